using System;
using System.Linq;
using System.CodeDom.Compiler;
using Microsoft.CSharp;
using System.Reflection;
using System.Dynamic;

namespace Concept.Utils
{
	/// <summary>
	/// Represents a C# scripted class. The user must provide a class that has a static method "Main" (by default). The Main method
	/// must accept the following parameters:
	/// public static object Main(Context context)
	/// </summary>
	public class CsScript
	{
		private ExpandoObject _context;
		private string _source;
		private string _usingClause;
		private string _hiddenSource;
		/// <summary>
		/// Each entry here becomes one "using" line in the using clause built by the constructor.
		/// </summary>
		private string[] DefaultNamespaces = new string[]{"System"};

		public const string DefaultEntryPointName = "Main";
		/// <summary>
		/// The method from the _compiledScriptInstance to be executed
		/// </summary>
		internal MethodInfo _compiledScript = null;
		internal Object _compiledScriptInstance = null;
		internal CSharpCodeProvider _compiledWithCompiler = null;
		/// <summary>
		/// The offset of the lines before user code
		/// </summary>
		internal int _linesOffset = 0;

		public CsScript()
		{
			CompilerErrors = new CompilerErrorCollection();
			_context = new ExpandoObject();
			_hiddenSource = String.Empty;
			_source = String.Empty;
			_usingClause = "";
			// With the single default namespace the clause is "using System;" followed by CRLF,
			// which is one line ahead of user code.
			foreach (string nameSpace in DefaultNamespaces)
			{
				_usingClause += "using " + nameSpace + ";\r\n"; 
			}
			EntryPointName = DefaultEntryPointName;
		}

		public System.CodeDom.Compiler.CompilerErrorCollection CompilerErrors { get; private set; }

		public string Name { get; set; }

		public string EntryPointName { get; set; }

		public Object Context
		{
			get
			{
				return _context;
			}
		}

		public string Source
		{
			get
			{
				return _source;
			}
			set
			{
				// Changing any piece of source drops the compiled method and instance, so
				// SuccessfullyCompiled turns false until the script is compiled again.
				if (_source != value)
				{
					_source = value;
					this._compiledScriptInstance = null;
					this._compiledScript = null;
				}
			}
		}


		/// <summary>
		/// This reports only that a method is cached; CompilerErrors is not consulted.
		/// </summary>
		public bool SuccessfullyCompiled
		{
			get
			{
				return this._compiledScript != null;
			}
		}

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
					this._compiledScriptInstance = null;
					this._compiledScript = null;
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
					this._compiledScriptInstance = null;
					this._compiledScript = null;
				}
			}
		}
	}
}
