/*
 * Loads a text file of key=value lines into the public data dictionary, splitting each line at its
 * first '='.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Blizzard
{
    public class GetData
    {
        public Dictionary<string, string> data;

        public GetData(string filePath)
        {
            data = new Dictionary<string, string>();

            // A missing file only writes a message; the StreamReader below then throws, the catch
            // writes another, and data stays empty.
            if (!File.Exists(filePath))
            {
                BlizzardSystem.WriteLine("No se puede encontrar el archivo '" + filePath + "'.");
            }

            try
            {
                using (StreamReader sr = new StreamReader(filePath))
                {
                    string line = null;

                    while ((line = sr.ReadLine()) != null)
                    {
                        // Empty lines and lines starting with '#' are skipped.
                        if (line.Length < 1 || line.StartsWith("#"))
                            continue;

                        int indexOf = line.IndexOf('=');

                        if (indexOf == -1) continue;

                        // Only the first '=' splits, so 'a=b=c' gives key 'a' and value 'b=c';
                        // surrounding spaces are kept.
                        string key = line.Substring(0, indexOf);
                        string value = line.Substring(indexOf + 1);

                        // A repeated key takes the value of its last line.
                        data[key] = value;
                    }
                    sr.Close();
                }

            }
            catch (Exception ex)
            {
                BlizzardSystem.WriteLine("No se pudo procesar el archivo; Error: " + ex.Message);
            }
        }
    }

}
