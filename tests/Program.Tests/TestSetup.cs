using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using Xunit;

// The program keeps process-wide state (AriaMxConfigurationManager.Current, ServiceLocator.Current,
// the singletons of its services): tests that set it must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace Program.Tests
{
    internal static class TestSetup
    {
        /// <summary>
        /// Mono has no WPF: calls of the models to CommandManager.InvalidateRequerySuggested (through the
        /// undo/redo manager) are served by an empty method of an assembly made here when PresentationCore
        /// cannot load. On Windows the real assembly loads and this handler never runs.
        /// </summary>
        [ModuleInitializer]
        internal static void Initialize()
        {
            // Under Mono the program's event-log writes (Logger of part 031) go to a folder of files.
            if (Type.GetType("Mono.Runtime") != null)
            {
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(Path.GetTempPath(), "AriaMxEventLog"));
            }

            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                if (!args.Name.StartsWith("PresentationCore,"))
                {
                    return null;
                }

                var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("PresentationCore"), AssemblyBuilderAccess.Run);
                var type = assembly.DefineDynamicModule("PresentationCore").DefineType("System.Windows.Input.CommandManager", TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed);
                type.DefineMethod("InvalidateRequerySuggested", MethodAttributes.Public | MethodAttributes.Static, typeof(void), Type.EmptyTypes).GetILGenerator().Emit(OpCodes.Ret);
                type.CreateType();
                return assembly;
            };
        }
    }
}
