using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Threading;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.UndoRedo;
using Microsoft.Practices.Prism.Events;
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
        /// undo/redo manager), the dye brushes, the string table's elements and the WPF types that the tab hub, its
        /// tabs, the menu and the run screen hold in fields (Visibility, DragEventArgs, MessageBoxResult,
        /// MouseWheelEventArgs) are served by empty types of assemblies made here when PresentationCore or
        /// PresentationFramework cannot load (the exported plot series' DoubleCollection is a list of doubles, the thermal
        /// profile's margins a Thickness of four values). On Windows the
        /// real assemblies load and this handler never runs.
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
                if (args.Name.StartsWith("PresentationFramework,"))
                {
                    return s_presentationFramework ?? (s_presentationFramework = DefinePresentationFramework());
                }
                if (!args.Name.StartsWith("PresentationCore,") || s_presentationCore != null)
                {
                    return s_presentationCore;
                }

                var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("PresentationCore"), AssemblyBuilderAccess.Run);
                ModuleBuilder module = assembly.DefineDynamicModule("PresentationCore");
                var type = module.DefineType("System.Windows.Input.CommandManager", TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed);
                type.DefineMethod("InvalidateRequerySuggested", MethodAttributes.Public | MethodAttributes.Static, typeof(void), Type.EmptyTypes).GetILGenerator().Emit(OpCodes.Ret);
                type.CreateType();
                module.DefineEnum("System.Windows.Visibility", TypeAttributes.Public, typeof(int)).CreateType();
                module.DefineType("System.Windows.DragEventArgs", TypeAttributes.Public).CreateType();
                module.DefineType("System.Windows.Input.MouseWheelEventArgs", TypeAttributes.Public).CreateType();
                module.DefineType("System.Windows.Media.DoubleCollection", TypeAttributes.Public, typeof(System.Collections.Generic.List<double>)).CreateType();
                DefineBrushes(module);
                DefineClipboard(module);
                return s_presentationCore = assembly;
            };
        }

        private static Assembly s_presentationCore;
        private static Assembly s_presentationFramework;

        /// <summary>
        /// Under Mono the WPF clipboard is served as the plate's Copy and Paste use it: SetData keeps the bytes of
        /// the stream, and GetDataObject().GetData gives them back in a new stream.
        /// </summary>
        private static void DefineClipboard(ModuleBuilder module)
        {
            var dataObject = module.DefineType("System.Windows.IDataObject", TypeAttributes.Public);
            FieldBuilder bytes = dataObject.DefineField("s_bytes", typeof(byte[]), FieldAttributes.Public | FieldAttributes.Static);
            ILGenerator il = dataObject.DefineMethod("GetData", MethodAttributes.Public, typeof(object), new[] { typeof(string) }).GetILGenerator();
            il.Emit(OpCodes.Ldsfld, bytes);
            il.Emit(OpCodes.Newobj, typeof(MemoryStream).GetConstructor(new[] { typeof(byte[]) }));
            il.Emit(OpCodes.Ret);
            ConstructorBuilder constructor = dataObject.DefineDefaultConstructor(MethodAttributes.Public);
            Type dataObjectType = dataObject.CreateType();
            var clipboard = module.DefineType("System.Windows.Clipboard", TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed);
            il = clipboard.DefineMethod("SetData", MethodAttributes.Public | MethodAttributes.Static, typeof(void), new[] { typeof(string), typeof(object) }).GetILGenerator();
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Castclass, typeof(MemoryStream));
            il.Emit(OpCodes.Callvirt, typeof(MemoryStream).GetMethod("ToArray"));
            il.Emit(OpCodes.Stsfld, bytes);
            il.Emit(OpCodes.Ret);
            il = clipboard.DefineMethod("GetDataObject", MethodAttributes.Public | MethodAttributes.Static, dataObjectType, Type.EmptyTypes).GetILGenerator();
            il.Emit(OpCodes.Newobj, constructor);
            il.Emit(OpCodes.Ret);
            clipboard.CreateType();
        }

        /// <summary>
        /// The dye and target colours of part 014 (DyeInfo, TargetInfo) are WPF brushes: under Mono they get empty
        /// brush types (Brush, SolidColorBrush, Color, ColorConverter, Brushes.Transparent and LightBlue, and the known
        /// brushes of ShareResources), so that the dye configuration and the plates that hold it can be made; the
        /// models keep the colour text themselves. The analysis plots area takes its experiment Colors and the plot types'
        /// RadialGradientBrush.
        /// </summary>
        private static void DefineBrushes(ModuleBuilder module)
        {
            var color = module.DefineType("System.Windows.Media.Color", TypeAttributes.Public | TypeAttributes.Sealed | TypeAttributes.SequentialLayout, typeof(ValueType));
            color.DefineField("m_argb", typeof(int), FieldAttributes.Private);
            Type colorType = color.CreateType();
            var brush = module.DefineType("System.Windows.Media.Brush", TypeAttributes.Public | TypeAttributes.Abstract);
            ConstructorBuilder brushConstructor = brush.DefineDefaultConstructor(MethodAttributes.Family);
            brush.CreateType();
            var solid = module.DefineType("System.Windows.Media.SolidColorBrush", TypeAttributes.Public | TypeAttributes.Sealed, brush);
            ConstructorBuilder solidConstructor = solid.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, new[] { colorType });
            ILGenerator il = solidConstructor.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Call, brushConstructor);
            il.Emit(OpCodes.Ret);
            Type solidType = solid.CreateType();
            module.DefineType("System.Windows.Media.RadialGradientBrush", TypeAttributes.Public, brush).CreateType();

            // ColorConverter.ConvertFromString gives a boxed empty colour; Brushes.Transparent a brush of it.
            var converter = module.DefineType("System.Windows.Media.ColorConverter", TypeAttributes.Public);
            il = converter.DefineMethod("ConvertFromString", MethodAttributes.Public | MethodAttributes.Static, typeof(object), new[] { typeof(string) }).GetILGenerator();
            il.Emit(OpCodes.Ldloc, il.DeclareLocal(colorType));
            il.Emit(OpCodes.Box, colorType);
            il.Emit(OpCodes.Ret);
            converter.CreateType();
            var brushes = module.DefineType("System.Windows.Media.Brushes", TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed);
            foreach (string name in new[] { "get_Transparent", "get_LightBlue", "get_Orange", "get_Navy", "get_Aquamarine", "get_HotPink", "get_DarkViolet", "get_LightSlateGray", "get_DarkGoldenrod", "get_PaleGreen", "get_BlueViolet", "get_DodgerBlue", "get_Black" })
            {
                il = brushes.DefineMethod(name, MethodAttributes.Public | MethodAttributes.Static | MethodAttributes.SpecialName, solidType, Type.EmptyTypes).GetILGenerator();
                il.Emit(OpCodes.Ldloc, il.DeclareLocal(colorType));
                il.Emit(OpCodes.Newobj, solidConstructor);
                il.Emit(OpCodes.Ret);
            }
            brushes.CreateType();
            var colors = module.DefineType("System.Windows.Media.Colors", TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed);
            foreach (string name in new[] { "Orange", "Navy", "Aquamarine", "HotPink", "DarkViolet", "LightSlateGray", "DarkGoldenrod", "PaleGreen", "AliceBlue", "Pink", "Salmon", "Fuchsia" })
            {
                il = colors.DefineMethod("get_" + name, MethodAttributes.Public | MethodAttributes.Static | MethodAttributes.SpecialName, colorType, Type.EmptyTypes).GetILGenerator();
                il.Emit(OpCodes.Ldloc, il.DeclareLocal(colorType));
                il.Emit(OpCodes.Ret);
            }
            colors.CreateType();
        }

        /// <summary>
        /// The string table of part 010 (LocalizationManager) is held in WPF elements: under Mono an empty
        /// FrameworkElement and ResourceDictionary let it load, with no table, so each text is its key. The
        /// converters of part 025 that the models call (time to text) implement an empty IValueConverter, and
        /// its dye colour converter an empty IMultiValueConverter.
        /// </summary>
        private static Assembly DefinePresentationFramework()
        {
            var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("PresentationFramework"), AssemblyBuilderAccess.Run);
            ModuleBuilder module = assembly.DefineDynamicModule("PresentationFramework");
            var dictionary = module.DefineType("System.Windows.ResourceDictionary", TypeAttributes.Public);
            ILGenerator il = dictionary.DefineMethod("get_Item", MethodAttributes.Public | MethodAttributes.SpecialName, typeof(object), new[] { typeof(object) }).GetILGenerator();
            il.Emit(OpCodes.Ldnull);
            il.Emit(OpCodes.Ret);
            dictionary.CreateType();
            module.DefineEnum("System.Windows.MessageBoxResult", TypeAttributes.Public, typeof(int)).CreateType();
            module.DefineEnum("System.Windows.Controls.ScrollBarVisibility", TypeAttributes.Public, typeof(int)).CreateType();
            module.DefineType("System.Windows.Controls.ItemsControl", TypeAttributes.Public).CreateType();
            var element = module.DefineType("System.Windows.FrameworkElement", TypeAttributes.Public);
            il = element.DefineMethod("get_Resources", MethodAttributes.Public | MethodAttributes.SpecialName, dictionary, Type.EmptyTypes).GetILGenerator();
            il.Emit(OpCodes.Ldnull);
            il.Emit(OpCodes.Ret);
            element.CreateType();
            var converter = module.DefineType("System.Windows.Data.IValueConverter", TypeAttributes.Public | TypeAttributes.Interface | TypeAttributes.Abstract);
            foreach (string name in new[] { "Convert", "ConvertBack" })
            {
                converter.DefineMethod(name, MethodAttributes.Public | MethodAttributes.Abstract | MethodAttributes.Virtual | MethodAttributes.NewSlot | MethodAttributes.HideBySig,
                    typeof(object), new[] { typeof(object), typeof(Type), typeof(object), typeof(System.Globalization.CultureInfo) });
            }
            converter.CreateType();
            module.DefineType("System.Windows.Data.IMultiValueConverter", TypeAttributes.Public | TypeAttributes.Interface | TypeAttributes.Abstract).CreateType();

            // The relative-quantity screen helper's collection view (CollectionViewSource.GetDefaultView) is none.
            var views = module.DefineType("System.Windows.Data.CollectionViewSource", TypeAttributes.Public);
            il = views.DefineMethod("GetDefaultView", MethodAttributes.Public | MethodAttributes.Static, typeof(System.ComponentModel.ICollectionView), new[] { typeof(object) }).GetILGenerator();
            il.Emit(OpCodes.Ldnull);
            il.Emit(OpCodes.Ret);
            views.CreateType();

            // Thickness(left, top, right, bottom), equal when its four values are (ValueType.Equals).
            var thickness = module.DefineType("System.Windows.Thickness", TypeAttributes.Public | TypeAttributes.Sealed | TypeAttributes.SequentialLayout, typeof(ValueType));
            il = thickness.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, new[] { typeof(double), typeof(double), typeof(double), typeof(double) }).GetILGenerator();
            string[] sides = { "Left", "Top", "Right", "Bottom" };
            for (int side = 0; side < sides.Length; side++)
            {
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldarg_S, (byte)(side + 1));
                il.Emit(OpCodes.Stfld, thickness.DefineField("m_" + sides[side], typeof(double), FieldAttributes.Private));
            }
            il.Emit(OpCodes.Ret);
            il = thickness.DefineMethod("op_Equality", MethodAttributes.Public | MethodAttributes.Static | MethodAttributes.SpecialName, typeof(bool), new Type[] { thickness, thickness }).GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Box, thickness);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Box, thickness);
            il.Emit(OpCodes.Call, typeof(object).GetMethod("Equals", new[] { typeof(object), typeof(object) }));
            il.Emit(OpCodes.Ret);
            thickness.CreateType();
            return assembly;
        }
        /// <summary>
        /// An event aggregator made with no UI thread: it delivers UI-thread subscriptions on the publisher's thread, so
        /// a test sees their work done when Publish returns.
        /// </summary>
        internal static EventAggregator PublisherThreadEvents()
        {
            SynchronizationContext kept = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            var events = new EventAggregator();
            SynchronizationContext.SetSynchronizationContext(kept);
            return events;
        }

        /// <summary>
        /// Mono's WindowsBase does not implement Freezable.Freeze, which ShareResources.GetBrush calls on each brush it
        /// makes: a brush of the colour is put in its cache of frozen brushes, where GetBrush finds it.
        /// </summary>
        internal static void CacheBrush(string colour)
        {
            var brushes = (System.Collections.IDictionary)typeof(ShareResources).GetField("s_frozenBrushes", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Type color = typeof(ShareResources).GetMethod("GetColor").ReturnType;
            brushes[colour] = Activator.CreateInstance(color.Assembly.GetType("System.Windows.Media.SolidColorBrush"), Activator.CreateInstance(color));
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
