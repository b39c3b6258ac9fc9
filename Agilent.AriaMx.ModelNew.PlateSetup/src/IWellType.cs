/*
 * Describes a well type by its abbreviation, name and description, and
 * GetColumnarDataForPropertyKey returns an untyped value for a string key.
 */
using System;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using System.Xml.Serialization;

namespace Agilent.AriaMx.ModelNew.PlateSetup
{
    /// <summary>
    /// Interface for WellType object.
    /// </summary>
    public interface IWellType
    {
        string Abbreviation { get; }

        String Name { get; }

        String Description { get; }

        object GetColumnarDataForPropertyKey(string key);
    }
}
