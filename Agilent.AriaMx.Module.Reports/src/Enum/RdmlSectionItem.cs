namespace Agilent.AriaMx.Module.Reports.Enum
{
    using System;

    /// <summary>
    /// Rdml section item
    /// </summary>
    public enum RdmlSectionItem
    {
        /// <summary>
        /// Default or error occurrance
        /// </summary>
        None = 0,

        /// <summary>
        /// Details Attribute
        /// </summary>
        Details,

        /// <summary>
        /// Experimenter first name Element
        /// </summary>
        FirstName,

        /// <summary>
        /// Experimenter last name Element
        /// </summary>
        LastName,

        /// <summary>
        /// Experimenter email address Element
        /// </summary>
        EmailAddress,

        /// <summary>
        /// Experimenter lab name Element
        /// </summary>
        LabName,

        /// <summary>
        /// Experimenter lab address Element
        /// </summary>
        LabAddress,

        /// <summary>
        /// Documentation Element
        /// </summary>
        Text,

        /// <summary>
        /// CDNA Synthesis Method element
        /// </summary>
        CDNASynthesisMethod,

        /// <summary>
        /// Template RNA Quality element
        /// </summary>
        TemplateRNAQuality,

        /// <summary>
        /// Template RNA Quantity element
        /// </summary>
        TemplateRNAQuantity,

        /// <summary>
        /// Template DNA Quality element
        /// </summary>
        TemplateDNAQuality,

        /// <summary>
        /// Template DNA Quantity element
        /// </summary>
        TemplateDNAQuantity,

        /// <summary>
        /// Dye Description element
        /// </summary>
        Description,

        /// <summary>
        /// Dye AmplificationEfficiencyMethod element
        /// </summary>
        AmplificationEfficiencyMethod,

        /// <summary>
        /// Dye BackgroundDeterminationMethod element
        /// </summary>
        BackgroundDeterminationMethod,

        /// <summary>
        /// Target Sequence element
        /// </summary>
        Sequences,

        /// <summary>
        /// Target CommercialAssay element
        /// </summary>
        CommercialAssay
    }
}
