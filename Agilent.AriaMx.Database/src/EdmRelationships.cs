using System.Data.Metadata.Edm;
using System.Data.Objects.DataClasses;
using Agilent.AriaMx.Database;

// Marks this assembly as holding attribute-mapped entity classes, so the object layer loads them
// from their Edm attributes.
[assembly: EdmSchema]

// The navigation associations of both models, named as the entity classes' RelationshipManager
// calls name them. Each is a foreign key association: the dependent's key column is also one of
// its scalar properties, and the csdl files give the matching referential constraints.
[assembly: EdmRelationship("Agilent.AriaMx.Database", "FK_ArchiveAuditTrail_ArchiveExperimentModifiedData", "ArchiveExperimentModifiedData", RelationshipMultiplicity.ZeroOrOne, typeof(ArchiveExperimentModifiedData), "ArchiveAuditTrail", RelationshipMultiplicity.Many, typeof(ArchiveAuditTrail), true)]
[assembly: EdmRelationship("Agilent.AriaMx.Database", "FK_ArchiveExperimentModifiedData_ArchiveExperiment_Masterr", "ArchiveExperiment_Master", RelationshipMultiplicity.One, typeof(ArchiveExperiment_Master), "ArchiveExperimentModifiedData", RelationshipMultiplicity.Many, typeof(ArchiveExperimentModifiedData), true)]
[assembly: EdmRelationship("Agilent.AriaMx.Database", "FK_AuditTrail_ExperimentModifiedData", "ExperimentModifiedData", RelationshipMultiplicity.ZeroOrOne, typeof(ExperimentModifiedData), "AuditTrail", RelationshipMultiplicity.Many, typeof(AuditTrail), true)]
[assembly: EdmRelationship("Agilent.AriaMx.Database", "FK_ExperimentModifiedData_Experiment_Master", "Experiment_Master", RelationshipMultiplicity.One, typeof(Experiment_Master), "ExperimentModifiedData", RelationshipMultiplicity.Many, typeof(ExperimentModifiedData), true)]
[assembly: EdmRelationship("Agilent.AriaMx.Database", "FK_MRUList_ExperimentModifiedData", "ExperimentModifiedData", RelationshipMultiplicity.One, typeof(ExperimentModifiedData), "MRUList", RelationshipMultiplicity.Many, typeof(MRUList), true)]
[assembly: EdmRelationship("Agilent.AriaMx.Database", "FK_MRUList_Users", "Users", RelationshipMultiplicity.One, typeof(Users), "MRUList", RelationshipMultiplicity.Many, typeof(MRUList), true)]
[assembly: EdmRelationship("Agilent.AriaMx.Database", "FK_SystemLog_Users", "Users", RelationshipMultiplicity.One, typeof(Users), "SystemLog", RelationshipMultiplicity.Many, typeof(SystemLog), true)]
[assembly: EdmRelationship("Agilent.AriaMx.Database", "FK_Template_Master_Users", "Users", RelationshipMultiplicity.One, typeof(Users), "Template_Master", RelationshipMultiplicity.Many, typeof(Template_Master), true)]
[assembly: EdmRelationship("Agilent.AriaMx.Database", "FK_Users_Roles", "UserRoles", RelationshipMultiplicity.One, typeof(UserRoles), "Users", RelationshipMultiplicity.Many, typeof(Users), true)]
