namespace Agilent.AriaMx
{
	/// <summary>
	/// Enumerator to represent applications versions
	/// </summary>
	public enum ApplicationVersions
	{
		/// <summary>
		/// AriaMx verion
		/// </summary>
		AriaMx,

		/// <summary>
		/// AriaDX version
		/// </summary>
		AriaDx,

		/// <summary>
		/// AriaYQ version
		/// </summary>
		AriaYQ
	}
}
