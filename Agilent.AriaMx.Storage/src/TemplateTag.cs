namespace Agilent.AriaMx.Storage
{
    /// <summary>
    /// Names of the element and attributes that describe a database template; the templates
    /// module reads them back by these names.
    /// </summary>
    internal enum TemplateTag
    {
        /// <summary>
        /// The element that holds one template.
        /// </summary>
        Template,

        /// <summary>
        /// The template name.
        /// </summary>
        Name,

        /// <summary>
        /// The date the template was created.
        /// </summary>
        CreatedDate,

        /// <summary>
        /// The user who saved the template.
        /// </summary>
        User,

        /// <summary>
        /// The template id in the database.
        /// </summary>
        Id
    }
}
