/*
 * Declares a class with no fields or behavior beyond a parameterless constructor that does
 * nothing.
 */
using System.ComponentModel.Composition;
 
using System.Windows;

using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.Modularity;

using Agilent.AriaMx.Module.UserManagement;
using Agilent.AriaMx.Infrastructure;

namespace Agilent.AriaMx.Module.UserManagerment
{
    public class UserManagementModule
    {
        public UserManagementModule()
        {
        }
    }
}
