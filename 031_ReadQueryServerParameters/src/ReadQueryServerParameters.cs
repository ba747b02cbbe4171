/*
 * Loads query-server settings from an XML file into a flat xParamDictionary keyed by element local
 * name. A null path falls back to a fixed file under the common application data folder. Leaf
 * children of qs elements are read first, then every child of db elements, then every descendant
 * of the params elements inside qs. Progress and errors go to an optional callback, and any
 * exception yields an empty dictionary.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AsyncTypes;
using xEngine.Framework;

namespace ReadQueryServerParameters
{
    public class ReadQueryServerParameters
    {
        /// <summary>
        /// progress_ may be null; every report passes 0, 0 for the two long arguments.
        /// </summary>
        public xParamDictionary ReadParameters(string xmlFile, Action<State, string, long, long> progress_)
        {
            var parameters = new xParamDictionary();

            if (xmlFile == null)
            {
                xmlFile = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "TorsaLor",
                    "xQueryServer",
                    "xQueryServer.xml"
                );
            }

            try
            {
                if (progress_ != null)
                {
                    progress_(State.Busy, "Readiing xml file from " + xmlFile, 0, 0);
                }
               
                // Throws on a missing or malformed file, which the catch below turns into an empty
                // result.
                var root = XElement.Load(xmlFile);

               
                if (root != null) 
                {
                    
                    var qsElement = root.Descendants("qs");
                    var parmsElements = qsElement.Descendants("params");
                   
                    // Only leaf children are taken, so a params element under qs is skipped here
                    // and read by the third loop instead; for example
                    // <qs><port>80</port><params><a>1</a></params></qs> gives port=80 here and a=1
                    // later.
                    foreach (var element in qsElement.Elements())
                    {
                        if (!element.HasElements)
                        {
                            string key = element.Name.LocalName;
                            string value = element.Value;
                            parameters.Add(key, value);
                        }
                    }
                    // Unlike the qs loop, this also takes children that have elements of their
                    // own; their Value is the joined text of all their descendants.
                    foreach (var element in root.Descendants("db").Elements())
                    {
                       
                        string key = element.Name.LocalName;
                        string value = element.Value;
                        parameters.Add(key, value);
                        
                    }
                    foreach (var element in parmsElements.Descendants())
                    {
                       
                            string key = element.Name.LocalName;
                            string value = element.Value;
                        parameters.Add(key, value);
                        
                    }
                }
                else
                {
                    if (progress_ != null)
                    {
                        progress_(State.Error, "Incorrectly formed xml file", 0, 0);
                    }
                }
            }
            catch (Exception ex)
            {
                if (progress_ != null)
                {
                    progress_(State.Error, 
                        "Failed reading QueryServer.xml at " + xmlFile + "\n" + ex.Message, 
                        0, 0);

                }
                // Entries gathered before the failure are dropped.
                return new xParamDictionary();
            }

            return parameters;
        }
    }
}
