using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace Agilent.AriaMx.ComplianceConfiguration
{
    public class Arguments
    {
        Dictionary<string, string> m_parameters;

        public Dictionary<string, string> Parameters { get { return m_parameters; } }

        /// <summary>
        /// Each argument is either "/name", "/name:value" or a bare value that belongs to the
        /// "/name" just before it. Names are stored lower-cased and values keep their case. When a
        /// name repeats, the first value wins.
        /// </summary>
        public Arguments(string[] args)
        {
            m_parameters = new Dictionary<string, string>();
            // A leading slash or any colon is a split point. For example "/param3:Test" splits
            // into "", "param3", "Test", and "value1" stays a single part.
            Regex spliter = new Regex(@"^/|:",
              RegexOptions.IgnoreCase | RegexOptions.Compiled);

            Regex remover = new Regex(@"^['""]?(.*?)['""]?$",
              RegexOptions.IgnoreCase | RegexOptions.Compiled);

            string parameter = null;
            string[] parts;

            // Valid parameters forms:
            // /param{ ,:}((",')value(",'))
            // Examples: 
            // /param1 value1 /param2 /param3:"Test-work" 
            // /param4:happy
            foreach (string txt in args)
            {
                // Look for new parameters (/) and a
                // possible enclosed value (:)
                parts = spliter.Split(txt, 3);

                // The part count is 1 for a bare value, 2 for a name alone, and 3 for a name with
                // an attached value.
                switch (parts.Length)
                {
                    // Found a value (for the last parameter 
                    // found (space separator))
                    case 1:
                        // A bare value with no pending name is dropped.
                        if (parameter != null)
                        {
                            if (!m_parameters.ContainsKey(parameter))
                            {
                                // Removes at most one leading and one trailing quote, so "'x'"
                                // becomes x.
                                parts[0] = remover.Replace(parts[0], "$1");
                                m_parameters.Add(parameter, parts[0]);
                            }
                            // The pending name is cleared even when the key already exists, so one
                            // name takes at most one following value.
                            parameter = null;
                        }
                        // else Error: no parameter waiting for a value (skipped)
                        break;

                    // Found just a parameter
                    case 2:
                        // The last parameter is still waiting. 
                        // With no value, store it without a value.
                        if (parameter != null)
                        {
                            // A name followed straight by another name is a flag and is stored
                            // with a null value.
                            if (!m_parameters.ContainsKey(parameter))
                                m_parameters.Add(parameter, null);
                        }

                        parameter = parts[1].ToLower();
                        break;

                    // Parameter with enclosed value
                    case 3:
                        // The last parameter is still waiting. 
                        // With no value, store it without a value.
                        if (parameter != null)
                        {
                            if (!m_parameters.ContainsKey(parameter))
                                m_parameters.Add(parameter, null);
                        }

                        parameter = parts[1].ToLower();

                        // Remove possible enclosing characters (",')
                        if (!m_parameters.ContainsKey(parameter))
                        {
                            parts[2] = remover.Replace(parts[2], "$1");
                            m_parameters.Add(parameter, parts[2]);
                        }

                        parameter = null;
                        break;
                }
            }
            // In case a parameter is still waiting
            if (parameter != null)
            {
                // A trailing flag would otherwise be lost when the loop ends.
                if (!m_parameters.ContainsKey(parameter))
                    m_parameters.Add(parameter, null);
            }
        }
    }
}
