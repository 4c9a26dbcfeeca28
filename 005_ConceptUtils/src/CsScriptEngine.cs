/*
 * Compiles CsScript objects into generated C# classes in memory and runs their entry method; it
 * can also compile source files into an assembly. Compile wraps the script's UsingClause and
 * Source in a class named after the script, adds one dynamic field per context key plus a Globals
 * field and the hidden sources, and keeps the created instance and method on the script. Execute
 * compiles when needed, fills those fields and invokes the method. Clear replaces the shared
 * context and drops the compiler, which forces every script to recompile.
 */
using Microsoft.CSharp;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Concept.Utils
{
  public class CsScriptEngine
  {
    private ExpandoObject _context;
    private CSharpCodeProvider _compiler;
    /// <summary>
    /// One parameter set is shared by Compile, GenerateDll and GenerateInMemory, so settings
    /// changed by one persist into the others' later calls.
    /// </summary>
    private CompilerParameters _compilerParameters;

    public CsScriptEngine()
    {
      Clear();
    }

    public dynamic Context
    {
      get
      {
        return _context;
      }
    }

    public dynamic Globals
    {
      get
      {
        return _context;
      }
    }

    public void Clear()
    {
      // A null compiler no longer matches the one recorded on any script, so Compile rebuilds each
      // script on its next call even if its sources are unchanged.
      _compiler = null;
      _context = new ExpandoObject();
      GC.Collect();
    }

    public string HiddenSource { get; set; }

    public bool Execute(CsScript script)
    {
      bool success = Compile(script);
      if (success)
      {
        // Engine values fill only the fields that the script's own Context does not define; script
        // values always win. This mirrors the field declarations made in Compile; keys added since
        // that compile have no field and stay reachable through Globals only.
        foreach (var ct in Context as IDictionary<string, object>)
        {
          if (!(script.Context as IDictionary<string, dynamic>).ContainsKey(ct.Key) && HasField(script, ct.Key))
            script._compiledScriptInstance.GetType().InvokeMember(ct.Key,
                                      BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.SetField,
                                      null,
                                      script._compiledScriptInstance,
                                      new[] { ct.Value });
        }
        foreach (var ct in script.Context as IDictionary<string, dynamic>)
        {
          // HasField skips keys added to the script's Context after the last compile, because
          // SetField on a missing field would throw.
          if (HasField(script, ct.Key))
            script._compiledScriptInstance.GetType().InvokeMember(ct.Key,
                                      BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.SetField,
                                      null,
                                      script._compiledScriptInstance,
                                      new[] { ct.Value });
        }
        // Globals receives the engine's ExpandoObject itself, so anything the script adds to it or
        // changes on it is visible through the engine's Context afterwards.
        script._compiledScriptInstance.GetType().InvokeMember("Globals",
                                          BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.SetField,
                                          null,
                                          script._compiledScriptInstance,
                                          new object[] { Globals });
        // The same instance is reused for every Execute until a recompile, so fields the script
        // sets that are not reassigned above keep their values between runs. Invoke passes no
        // arguments, so the entry method must take none.
        script._compiledScript.Invoke(script._compiledScriptInstance, null);
      }
      return success;
    }

    public bool Compile(CsScript script, out string diagnostic)
    {
      try
      {
        diagnostic = "";
        // False means compiler errors, formatted with line numbers relative to Source; an
        // exception, such as a missing entry method, is caught and reported instead.
        bool success = Compile(script); if (!success)
          diagnostic = CompilerErrorsToDiagnostic(script.CompilerErrors, script._linesOffset); return success;
      }
      catch (Exception e)
      {
        diagnostic = "Exception " + e.GetType().Name + " : " + e.Message;
        return false;
      }
    }

    public bool Execute(CsScript script, out string diagnostic)
    {
      try
      {
        diagnostic = "";
        bool success = Execute(script); if (!success)
          diagnostic = CompilerErrorsToDiagnostic(script.CompilerErrors, script._linesOffset); return success;
      }
      catch (Exception e)
      {
        // Exceptions thrown by the script itself arrive wrapped by MethodInfo.Invoke, so the inner
        // exception carries the script's own type and message.
        if (e.InnerException != null)
          diagnostic = "Exception " + e.InnerException.GetType().Name + " : " + e.InnerException.Message;
        else
          diagnostic = "Exception " + e.GetType().Name + " : " + e.Message;
        return false;
      }
    }

    public Assembly GenerateDll(string assemblyPath, IEnumerable<string> pathes)
    {
      // The true argument only matters if no compiler exists yet; an existing compiler keeps its
      // current parameters.
      InitializeCompiler(true);
      _compilerParameters.OutputAssembly = assemblyPath;
      CompilerResults result = _compiler.CompileAssemblyFromFile(_compilerParameters, pathes.ToArray());
      if (result.Errors.HasErrors)
      {
        foreach (var err in result.Errors)
          Console.WriteLine((err as CompilerError).ErrorText);
      }
      return result.CompiledAssembly;
    }

    public Assembly GenerateInMemory(string name, IEnumerable<string> pathes)
    {
      InitializeCompiler(true);
      _compilerParameters.OutputAssembly = null;
      _compilerParameters.GenerateExecutable = false;
      _compilerParameters.GenerateInMemory = true;
      CompilerResults result = _compiler.CompileAssemblyFromFile(_compilerParameters, pathes.ToArray());
      // Unlike GenerateDll, this returns null when there are errors; the errors go to the console.
      if (result.Errors.HasErrors)
      {
        foreach (var err in result.Errors)
          Console.WriteLine((err as CompilerError).ErrorText);
        return null;
      }
      return result.CompiledAssembly;
    }

    internal bool Compile(CsScript script)
    {
      // Recompiles when the script has no compiled method, which any change to its sources causes,
      // or when another compiler instance built it, as after Clear or with a different engine.
      if (script._compiledScript == null || script._compiledWithCompiler != _compiler)
      {
        //compile script
        StringBuilder sourceHeader = new StringBuilder();
        InitializeCompiler();
        // Clears any output path that GenerateDll left in the shared parameters.
        _compilerParameters.OutputAssembly = null;
        script._compiledWithCompiler = _compiler;
        string nameSpace = "__CsScript__";
        string className = "";
        // Every character outside ASCII letters and digits becomes an underscore, so a Name of "my
        // script-1" gives the class my_script_1.
        foreach (char c in script.Name)
        {
          if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z'))
            className += c;
          else
            className += "_";
        }

        sourceHeader.AppendLine(script.UsingClause);
        sourceHeader.AppendLine("namespace " + nameSpace);
        sourceHeader.AppendLine("{");
        sourceHeader.AppendLine("class " + className);
        sourceHeader.AppendLine("{");

        //count lines offset
        script._linesOffset = (from c in sourceHeader.ToString() where c == '\n' select c).Count();
        sourceHeader.AppendLine(script.Source);

        // Context fields come after Source, so they do not shift the offset. An engine key that
        // the script also defines is declared only once, from the script's side, so no field is
        // declared twice.
        foreach (var ct in Context as IDictionary<string, object>)
        {
          if (!(script.Context as IDictionary<string, dynamic>).ContainsKey(ct.Key))
            sourceHeader.AppendLine("dynamic " + ct.Key + ";");
        }

        foreach (var ct in script.Context as IDictionary<string, dynamic>)
        {
          sourceHeader.AppendLine("dynamic " + ct.Key + ";");
        }

        sourceHeader.AppendLine("dynamic Globals;");
        // Hidden members follow the fields, so errors in them are reported with line numbers past
        // the end of Source.
        sourceHeader.AppendLine(script.HiddenSource);
        sourceHeader.AppendLine(HiddenSource); //append engine specific hidden members

        sourceHeader.AppendLine("}");
        sourceHeader.AppendLine("}");
        CompilerResults results = _compiler.CompileAssemblyFromSource(_compilerParameters, new string[] { sourceHeader.ToString() });
        // Errors from any earlier compile are dropped first, so the collection reflects only this
        // attempt.
        script.CompilerErrors.Clear();
        if (results.Errors.HasErrors)
        {
          script.CompilerErrors.AddRange(results.Errors);
          return false;
        }
        else
        {
          Type classType = results.CompiledAssembly.GetType(nameSpace + "." + className);
          script._compiledScriptInstance = Activator.CreateInstance(classType);

          // The entry method may be static or instance and of any visibility, but it must be
          // declared on the generated class itself; if none is found, the exception reaches the
          // caller.
          script._compiledScript = classType.GetMethod(script.EntryPointName,
            BindingFlags.Static | BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.NonPublic);
          if (script._compiledScript == null)
            throw new Exception("could not find script method " + script.EntryPointName + "() in " + nameSpace + "." + className);
          return true;
        }
      }
      else
        return true;
    }

    private static bool HasField(CsScript script, string name)
    {
      return script._compiledScriptInstance.GetType().GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance) != null;
    }

    private string CompilerErrorsToDiagnostic(CompilerErrorCollection errors, int linesOffset)
    {
      string str = "";
      if (errors.HasErrors)
      {
        str = errors.Count.ToString(CultureInfo.InvariantCulture) + " errors:\r\n";
        for (int i = 0; i < errors.Count; i++)
        {
          str += "Line " + (errors[i].Line - linesOffset).ToString(CultureInfo.InvariantCulture) + ", Column " + errors[i].Column.ToString(CultureInfo.InvariantCulture) + " : " + errors[i].ErrorText + "\r\n";
        }
      }
      return str;
    }

    private void InitializeCompiler(bool generateExecutable = false)
    {
      if (_compiler == null)
      {
        _compiler = new CSharpCodeProvider();
        _compilerParameters = new CompilerParameters();
        // References every loaded assembly that has a file location, so scripts can use any type
        // already loaded in the current application domain; dynamic assemblies have no location
        // and are skipped.
        foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
        {
          if (!a.IsDynamic)
            _compilerParameters.ReferencedAssemblies.Add(a.Location);
        }
        _compilerParameters.GenerateExecutable = false;
        _compilerParameters.GenerateInMemory = !generateExecutable;
      }
    }
  }
}
