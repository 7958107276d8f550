using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.Loader;
using ICAL.Framework.Util;
using Xunit;

namespace ICAL.Tests.Framework
{
    public class AssemblyUtilsTests
    {
        /// <summary>
        /// Finds no assembly by name that the build didn't reference, as a program's load context:
        /// the test host's finds every file of the test's folder.
        /// </summary>
        private class ProgramContext : AssemblyLoadContext
        {
            protected override Assembly Load(AssemblyName name) => throw new FileNotFoundException(name.Name);
        }

        [Fact]
        public void AnAssemblyInTheProgramsFolderIsLoadedByName()
        {
            // A user exit that the build doesn't reference, placed beside the program.
            var exit = new PersistedAssemblyBuilder(new AssemblyName("UserExitBeside"), typeof(object).Assembly);
            exit.DefineDynamicModule("UserExitBeside").DefineType("UserExitBeside.Exit", TypeAttributes.Public).CreateType();
            exit.Save(Path.Combine(AppContext.BaseDirectory, "UserExitBeside.dll"));

            using (new ProgramContext().EnterContextualReflection())
                Assert.Equal("UserExitBeside.Exit", new AssemblyUtils().GetType("UserExitBeside, Version=0.0.0.0", "UserExitBeside.Exit")?.FullName);
        }
    }
}
