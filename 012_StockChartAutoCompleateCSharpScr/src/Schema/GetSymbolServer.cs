using System;
using System.Collections.Generic;
using System.IO;

namespace StockChartAutoCompleate.CSharp.Script.Schema
{
    public static class GetSymbolServer
    {   
        /// <summary>
		/// Emulates that which is executed on the server-side source of the choice set for the AutoCompleteBox.
        /// Gets a (filtered)collection of items that should be made available to the user as suggestions for the text that has been entered.
        /// </summary>
        /// <param name="startKey">The string to search for in the data object.</param>
        /// <returns>A sequence of data objects suitable for use in the list of suggestions.</returns>
        public static List<string> Projector(string startKey)
        {
            List<string> returnCollection = new List<string>();
            string readLine;
            // The path is relative to the working directory, three levels up; the file is read
            // fresh on every call.
            using (StreamReader reader = new StreamReader("..\\..\\..\\StockSymbols.txt"))
            while ((readLine = reader.ReadLine()) != null)
            {
                // Matching is case-sensitive against the upper-cased key, so the list must hold
                // upper-case symbols; an empty key matches every line.
                if (readLine.StartsWith(startKey.ToUpper()))
                    returnCollection.Add(readLine);
            }
            return returnCollection;
        }

    }
}
