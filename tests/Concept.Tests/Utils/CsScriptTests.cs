/*
 * Compiles and runs C# scripts with CsScriptEngine inside a new AppDomain that is unloaded after
 * each call. ScriptHost is created in that domain and reached through a proxy, and its out
 * parameters carry the diagnostic text and the Globals.Result value back. The tests cover context
 * variables combined with engine globals, a second run of a compiled script, compile errors with
 * their source line, and runtime or missing-entry-point errors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Concept.Utils;
using Xunit;

namespace Concept.Tests.Utils
{
    /// <summary>
    /// CsScriptEngine references every assembly loaded in its application domain. Other tests load
    /// plugin assemblies from temp folders that they delete, so the scripts run in a fresh domain.
    /// </summary>
    public class CsScriptTests
    {
        /// <summary>
        /// Deriving from MarshalByRefObject makes CreateInstanceAndUnwrap return a proxy, so
        /// Execute runs inside the new domain.
        /// </summary>
        public sealed class ScriptHost : MarshalByRefObject
        {
            /// <summary>
            /// The engine holds Offset = 2 and the script Value = 40; a script may leave Globals.Result.
            /// Each further run sets Value one higher and executes the compiled script again.
            /// </summary>
            public bool Execute(string name, string source, bool compileOnly, out string diagnostic, out object result, int runs)
            {
                var engine = new CsScriptEngine();
                engine.Context.Offset = 2;
                var script = new CsScript { Name = name, Source = source };
                script.Context.Value = 40;

                // compileOnly only compiles; otherwise the first Execute compiles and runs the
                // script.
                var success = compileOnly ? engine.Compile(script, out diagnostic) : engine.Execute(script, out diagnostic);
                // With runs = 2 the loop executes once more with Value 41, so Value + Offset gives
                // 43.
                for (var run = 1; success && run < runs; run++)
                {
                    script.Context.Value = 40 + run;
                    success = engine.Execute(script, out diagnostic);
                }

                ((IDictionary<string, object>)engine.Globals).TryGetValue("Result", out result);
                // A run that reports success still fails here if the script is not marked as
                // compiled.
                return success && script.SuccessfullyCompiled;
            }
        }

        private static bool Execute(string name, string source, bool compileOnly, out string diagnostic, out object result, int runs = 1)
        {
            // The new domain resolves assemblies from the test assembly's folder, so it can load
            // ScriptHost.
            var setup = new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(typeof(ScriptHost).Assembly.Location) };
            var domain = AppDomain.CreateDomain("CsScriptTests", null, setup);
            try
            {
                var host = (ScriptHost)domain.CreateInstanceAndUnwrap(typeof(ScriptHost).Assembly.FullName, typeof(ScriptHost).FullName);
                return host.Execute(name, source, compileOnly, out diagnostic, out result, runs);
            }
            finally
            {
                // Unloading in finally drops the domain and every assembly loaded into it, even
                // when the script throws.
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void ScriptIsCompiledAndRunWithItsContextAndTheEngineGlobals()
        {
            string diagnostic;
            object result;

            Assert.True(Execute("adder script", "void Main() { Globals.Result = (int)Value + (int)Offset; }", false, out diagnostic, out result), diagnostic);

            // Value 40 from the script context plus Offset 2 from the engine gives 42.
            Assert.Equal(42, result);
        }

        [Fact]
        public void CompiledScriptRunsAgainWithTheValuesItLeftInGlobals()
        {
            string diagnostic;
            object result;

            Assert.True(Execute("rerun script", "void Main() { Globals.Result = (int)Value + (int)Offset; }", false, out diagnostic, out result, 2), diagnostic);

            Assert.Equal(43, result);
        }

        [Fact]
        public void CompileErrorIsReportedOnTheLineOfTheSource()
        {
            string diagnostic;
            object result;

            // The type error sits on the third line of the source, counting lines split by "\n".
            Assert.False(Execute("broken", "void Main()\n{\n  int x = \"text\";\n}", false, out diagnostic, out result));

            Assert.Contains("errors:", diagnostic);
            Assert.Contains("Line 3,", diagnostic);
        }

        [Fact]
        public void ExceptionInTheScriptOrMissingEntryPointIsReported()
        {
            string diagnostic;
            object result;

            Assert.False(Execute("thrower", "void Main() { throw new System.InvalidOperationException(\"stop\"); }", false, out diagnostic, out result));
            // A runtime exception is reported as "Exception", the exception type name, " : " and
            // the message.
            Assert.Equal("Exception InvalidOperationException : stop", diagnostic);

            // Compiling alone is enough to report that the script has no Main() entry point.
            Assert.False(Execute("noentry", "void Run() { }", true, out diagnostic, out result));
            Assert.Contains("Main()", diagnostic);
        }
    }
}
