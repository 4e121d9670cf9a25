/*
 * Finds :name bind placeholders in SQL text and adds any not yet listed to an editor parameter
 * list. sqlScanParametersList first strips block and line comments so placeholders inside them are
 * ignored, then collects distinct names in order of first appearance. sqlMergeParameters compares
 * those names case-insensitively with the existing parameters and appends the unmatched ones.
 */
using DesktopCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;

namespace AdminMonitor.MainPages.QueryEditor
{
    class SQLParser
    {
        /// <summary>
        /// Null inputs leave the list unchanged, and no parameter is ever removed. Example: scanned
        /// names 'Id' and 'id' on an empty list add 'Id' as varchar/'in', then 'id' matches it and
        /// is skipped.
        /// </summary>
        public void sqlMergeParameters(ObservableCollection<CarabiServerAPI.SystemTasks.AdminTasks.EditorQueryParam> baseParams, List<String> newParams)
        {
            if (baseParams == null) return;
            if (newParams == null) return;
            foreach (string param in newParams)
            {
                bool found = false;
                foreach (CarabiServerAPI.SystemTasks.AdminTasks.EditorQueryParam basePararm in baseParams)
                {
                    if (param.ToUpper() == basePararm.ParamName.ToUpper()) found = true;
                }

                if (!found)
                {
                    baseParams.Add(new CarabiServerAPI.SystemTasks.AdminTasks.EditorQueryParam(param, "varchar", "in"));
                }
            }

        }

        public List<String> sqlScanParametersList(string sqlCode)
        {

            string pureCode = sqlRemoveComments(sqlCode);

            // Each match has one capture group, the name after the colon; duplicates are dropped
            // case-sensitively, leaving case-folding to sqlMergeParameters.
            Regex re = new Regex(":(\\w+)", RegexOptions.IgnoreCase);

            Match m = re.Match(pureCode);
            List<String> results = new List<String>();
            while (m.Success)
            {
                for (int i = 1; i < m.Groups.Count; i++)
                {
                    Group g = m.Groups[i];
                    if (!results.Contains(g.ToString()))
                    {
                        results.Add(g.ToString());
                    }
                }
                m = m.NextMatch();
            }

            return results;
        }

        private string sqlRemoveComments(string sqlScript)
        {
            string script = sqlScript;

            //multiline comments /* */
            while (script.IndexOf("/*") > -1)
            {
                int startComment = script.IndexOf("/*");
                int endComment = script.IndexOf("*/", startComment + 2);
                if (endComment == -1)
                {
                    endComment = script.Length - 2;
                }

                string beforComment = script.Substring(0, startComment);
                string afterComment = script.Substring(endComment + 2);
                script = beforComment + afterComment;
            }

            //single comments --
            string[] lines = script.Split('\n');
            script = "";
            foreach (string line in lines)
            {
                // Everything from "--" to the end of the line is cut, and each kept line gets a
                // newline appended, so the result ends with an extra newline.
                var commentIndex = line.IndexOf("--");
                if (commentIndex == -1)
                {
                    script += line + "\n";
                }
                else
                {
                    script += line.Substring(0, commentIndex) + "\n";
                }
            }

            return script;
        }
    }
}
