// Stand-in for the front's plug-in API: attributes and exceptions. See the README.
using System;

namespace Resto.Front.Api.Attributes
{
    /// <summary>The licensed module a plug-in belongs to; the front checks its licence before it constructs the plug-in.</summary>
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int ProgramModuleId)
        {
            this.ProgramModuleId = ProgramModuleId;
        }

        public int ProgramModuleId { get; }
    }
}

namespace Resto.Front.Api.Attributes.JetBrains
{
    /// <summary>Only here because the plug-in's LicenseResource.cs imports this namespace.</summary>
    internal static class NamespaceMarker
    {
    }
}

namespace Resto.Front.Api.Exceptions
{
    public class LicenseRestrictionException : Exception
    {
    }

    public class PaymentSystemRegistrationException : Exception
    {
    }

    public class PluginSettingsException : Exception
    {
        public PluginSettingsException(string message) : base(message)
        {
        }
    }

    public class CannotCreateEntityException : Exception
    {
        public CannotCreateEntityException(string message) : base(message)
        {
        }
    }
}
