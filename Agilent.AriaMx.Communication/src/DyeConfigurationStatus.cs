/*
 * Holds a list of integer dye settings behind a get-only property; the parameterless constructor
 * fills it with six entries of -1, and the other constructor takes the caller's list.
 */
namespace   Agilent.AriaMx.Communication
{
    /// <summary>
    /// Put all the dye configuration information 
    /// </summary>
    public class DyeConfigurationStatus: IDyeConfigurationStatus
    {
        #region private member variables

            private System.Collections.Generic.List< int> m_dyes = null;
        #endregion

        #region public properties

            /// <summary>
            /// constructor
            /// </summary>
            public DyeConfigurationStatus(System.Collections.Generic.List<int> dyes)
            {
                // Stores the reference, not a copy, so later edits by either side are seen by
                // both; a null argument makes Dyes return null.
                m_dyes = dyes;
            }
            public DyeConfigurationStatus()
            {
                System.Collections.Generic.List<int> dyes = new System.Collections.Generic.List<int>();
                for (int i = 0; i < 6; i++)
                    dyes.Add(-1);
                m_dyes = dyes;
            }
            /// <summary>
            /// Dye configuration list
            /// </summary>
            public System.Collections.Generic.List<int>  Dyes
            {
                get {return m_dyes;}
            }

        #endregion
    }
}
