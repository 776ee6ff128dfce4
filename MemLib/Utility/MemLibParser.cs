/*
 * Compiles C# source text into an in-memory assembly and runs one method of it through reflection.
 * Exec calls Compile, takes the first exported type of the result, builds an instance with its
 * parameterless constructor and invokes the public method whose name matches the given value's
 * text. Failures never throw to the caller; compiler messages and exception messages are gathered
 * in the error out parameter and null is returned.
 */
using System;
using System.Reflection;
using System.CodeDom.Compiler;
using Microsoft.CSharp;
using MemLib.Classes.Enums;
using MemLib.Resource;

namespace MemLib.Utility
{
    public static class MemLibParser
    {
        #region Methods
        private static Assembly Compile(string src, out string error)
        {
            error = string.Empty;

            CodeDomProvider codeProvider = new CSharpCodeProvider();
            // The compiler gets the reference assembly list supplied by ResourceUtility, so the
            // source can only use types from those references.
            CompilerParameters parameters = new CompilerParameters(ResourceUtility.GetAppReferences());

            // Keeps the assembly in memory instead of writing it to disk.
            parameters.GenerateInMemory = true;

            CompilerResults results = codeProvider.CompileAssemblyFromSource(parameters, new string[] { src });
            codeProvider.Dispose();
            if (results.Errors.HasErrors)
            {
                // Each compiler error becomes one line of "line:column text", for example "3:15 ;
                // expected".
                foreach (CompilerError err in results.Errors)
                {
                    error += string.Format("{0}:{1} {2}", err.Line, err.Column, err.ErrorText) + Environment.NewLine;
                }
                return null;
            }

            return results.CompiledAssembly;
        }

        public static object Exec(string src, DynamicMethod method, object[] parameters, out string error)
        {
            error = string.Empty;
            try
            {
                // When compilation fails, Compile returns null, so the next line throws and the
                // catch appends that exception's message after the compiler messages.
                Assembly objAssembly = Compile(src, out error);

                // Only the first exported (public) type is used, so the source must declare its
                // target class first among its public types.
                Type type = objAssembly.GetExportedTypes()[0];

                // Requires a public parameterless constructor; without one GetConstructor returns
                // null and the call fails into the catch.
                object instance = type.GetConstructor(Type.EmptyTypes).Invoke(new object[] { });

               // The method is looked up by the enum-style name from method.ToString(), and its
               // return value is passed back boxed as object.
               return type.GetMethod( method.ToString() ).Invoke(instance, parameters);
            }
            catch(Exception ex)
            {
                error += Environment.NewLine + ex.Message;
                return null;
            }
        }

        #endregion
    }
}
