/*
 * Event data asking a handler for input: it names an assembly and class as strings and carries an
 * arbitrary data object, all fixed at construction.
 */
using System;

namespace Agilent.AriaMx.Module.Qualification
{
    public class InputRequiredEventArgs : EventArgs
    {
        /// <summary>
        /// Leaves all three properties null, and their private setters mean derived types cannot
        /// fill them in later.
        /// </summary>
        public InputRequiredEventArgs() { }

        public InputRequiredEventArgs(string assemblyName, string className, object dataContext)
        {
            ClassName = className;
            DataContext = dataContext;
            AssemblyName = assemblyName;
        }

        public string ClassName { get; private set; }

        public string AssemblyName { get; private set; }

        public object DataContext { get; private set; }
    }
}
