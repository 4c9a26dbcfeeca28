/*
 * Holds one script's source, its own context values and the compiled state that CsScriptEngine
 * fills in and reuses. Source, UsingClause and HiddenSource all feed the generated class. Setting
 * any of them to a different value drops the compiled instance and method, so SuccessfullyCompiled
 * turns false and the engine's next Compile rebuilds the class.
 */
using Microsoft.CSharp;
using System.CodeDom.Compiler;
using System.Dynamic;
using System.Reflection;

namespace Concept.Utils
{
  public class CsScript
  {
    public const string DefaultEntryPointName = "Main";
    public CompilerErrorCollection CompilerErrors { get; private set; }

    private string[] DefaultNamespaces = new string[] { "System" };
    private ExpandoObject _context;
    private string _source;
    private string _usingClause;
    private string _hiddenSource;

    /// <summary>
    /// These are set by CsScriptEngine.Compile: the live instance of the generated class, its entry
    /// method, the compiler that built it, and the count of generated lines before Source, which is
    /// used to map error lines back.
    /// </summary>
    internal object _compiledScriptInstance;
    internal MethodInfo _compiledScript;
    internal CSharpCodeProvider _compiledWithCompiler;
    internal int _linesOffset;

    public CsScript()
    {
      CompilerErrors = new CompilerErrorCollection();
      _context = new ExpandoObject();
      _hiddenSource = string.Empty;
      _source = string.Empty;
      _usingClause = "";
      // With the default namespaces this yields the single line "using System;".
      foreach (var n in DefaultNamespaces)
        _usingClause += "using " + n + ";\r\n";
      EntryPointName = DefaultEntryPointName;
    }
    public string Name { get; set; }

    public string EntryPointName { get; set; }

    public dynamic Context { get { return _context; } }

    public string Source
    {
      get { return _source; }
      set
      {
        if (_source != value)
        {
          _source = value;
          _compiledScriptInstance = null;
          _compiledScript = null;
        }
      }
    }

    public bool SuccessfullyCompiled { get { return _compiledScript != null; } }

    public string UsingClause
    {
      get
      {
        return _usingClause;
      }

      set
      {
        if (_usingClause != value)
        {
          _usingClause = value;
          _compiledScriptInstance = null;
          _compiledScript = null;
        }
      }
    }

    public string HiddenSource
    {
      get
      {
        return _hiddenSource;
      }

      set
      {
        if (_hiddenSource != value)
        {
          _hiddenSource = value;
          _compiledScriptInstance = null;
          _compiledScript = null;
        }
      }
    }
  }
}
