using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.UndoRedo;
using Microsoft.Practices.ServiceLocation;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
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

                // On Windows the installer makes the program's event source; Mono's file log refuses the
                // overflow policy that Logger sets when it makes the source itself, so it is made here.
                if (!System.Diagnostics.EventLog.SourceExists("AriaMx"))
                {
                    System.Diagnostics.EventLog.CreateEventSource("AriaMx", "AriaMx Logs");
                }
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
        /// <summary>
        /// Sets the service locator to one that serves an experiment service whose every area has the given
        /// undo/redo manager (the other members read as null or 0), as the models reach it.
        /// </summary>
        internal static void UseExperimentService(IActionManager manager)
        {
            var locator = new ExperimentServiceLocator { ExperimentService = (IExperimentService)new ExperimentServiceProxy(manager).GetTransparentProxy() };
            ServiceLocator.SetLocatorProvider(() => locator);
        }

        private class ExperimentServiceProxy : RealProxy
        {
            private readonly IActionManager m_manager;

            public ExperimentServiceProxy(IActionManager manager) : base(typeof(IExperimentService))
            {
                m_manager = manager;
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                Type returnType = ((MethodInfo)call.MethodBase).ReturnType;
                object result = returnType == typeof(IActionManager) ? m_manager
                    : returnType.IsValueType && returnType != typeof(void) ? Activator.CreateInstance(returnType) : null;
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        private class ExperimentServiceLocator : IServiceLocator
        {
            public IExperimentService ExperimentService;

            public TService GetInstance<TService>()
            {
                return (TService)(object)ExperimentService;
            }
        }
    }
}
