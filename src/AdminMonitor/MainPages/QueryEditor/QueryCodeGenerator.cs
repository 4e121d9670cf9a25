/*
 * Builds ready-to-paste call snippets in six forms (C#, Java, JavaScript, Delphi, PHP and JSON)
 * for running one named query with a list of parameters. Each snippet is exposed as a bindable
 * string property. Generate passes the same name and list to each private builder in turn and
 * stores the results. The C#, Java, JavaScript and PHP builders share one pattern: they write one
 * comma-terminated line per parameter with its type after a trailing comment, then cut the last
 * comma in the text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CarabiServerAPI.SystemTasks.AdminTasks;
using Prism.Mvvm;

namespace AdminMonitor.MainPages.QueryEditor
{
    class QueryCodeGenerator : BindableBase
    {
        private string _sharpCode;

        public string SharpCode
        {
            get { return _sharpCode; }
            // The equality check skips the change notification when the same text is assigned
            // again; the other snippet setters do the same.
            set { if (_sharpCode == value) return; _sharpCode = value; RaisePropertyChanged("SharpCode"); }
        }

        private string _delphiCode;

        public string DelphiCode
        {
            get { return _delphiCode; }
            set { if (_delphiCode == value) return; _delphiCode = value; RaisePropertyChanged("DelphiCode"); }
        }

        private string _javaCode;

        public string JavaCode
        {
            get { return _javaCode; }
            set { if (_javaCode == value) return; _javaCode = value; RaisePropertyChanged("JavaCode"); }
        }

        private string _javaScriptCode;

        public string JavaScriptCode
        {
            get { return _javaScriptCode; }
            set { if (_javaScriptCode == value) return; _javaScriptCode = value; RaisePropertyChanged("JavaScriptCode"); }
        }

        private string _phpCode;

        public string PHPCode
        {
            get { return _phpCode; }
            set { if (_phpCode == value) return; _phpCode = value; RaisePropertyChanged("PHPCode"); }
        }
        private string _JSONCode;

        public string JSONCode
        {
            get { return _JSONCode; }
            set { if (_JSONCode == value) return; _JSONCode = value; RaisePropertyChanged("JSONCode"); }
        }



        /// <summary>
        /// Each parameter becomes a QueryParam with its name and an empty value, followed by a
        /// comment holding its type. The list is wrapped in a QueryTask call with 100 and null as
        /// its last two arguments.
        /// </summary>
        private string generateSharpCode(string queryName, List<EditorQueryParam> paramlist)
        {
            string paramsStr = "";
            foreach (var item in paramlist)
            {
                paramsStr +=
                    "\t\t\t" +
                    string.Format("new QueryParam(\r\n" +
                                  "                                                \"{0}\", \r\n" +
                                  "                                                \"\"), //{1}", item.ParamName, item.ParamType) +
                            "\r\n";
            }
            // An empty list leaves the text empty; without this guard LastIndexOf would return -1
            // and Substring(0, -1) would throw. For a parameter "id" of type "int", the line
            // ending `""), //int` becomes `"") //int`.
            if(paramsStr.Length>0)
            {
                int index = paramsStr.LastIndexOf(",");
                paramsStr = paramsStr.Substring(0,index)+paramsStr.Substring(index+1,paramsStr.Length-index-1)   ;
            }
            return string.Format(
                "CoreService.StartTask(\n" +
                "\tnew QueryTask(\"{0}\",\n" +
                "\t\tnew QueryParamList(\n" +
                "{1}\t),\n" +
                "\t\t100,\n" +
                "\t\tnull));", queryName, paramsStr);

        }
        /// <summary>
        /// Uses the same parameter lines as the C# builder, with one less tab of indent. The query
        /// name is written twice, as the first and the last argument of StartQuery.
        /// </summary>
        private string generateJavaCode(string queryName, List<EditorQueryParam> paramlist)
        {
            string paramsStr = "";
            foreach (var item in paramlist)
            {
                paramsStr +=
                    "\t\t" +
                    string.Format("new QueryParam(\r\n" +
                                  "                                                \"{0}\", \r\n" +
                                  "                                                \"\"), //{1}", item.ParamName, item.ParamType) +
                            "\r\n";
            }
            if (paramsStr.Length > 0)
            {
                int index = paramsStr.LastIndexOf(",");
                paramsStr = paramsStr.Substring(0, index) + paramsStr.Substring(index+1, paramsStr.Length - index - 1);
            }
            return string.Format(
"conn.service.StartQuery(\n" +
"\t\"{0}\",\n" +
"\t100,\n" +
"\tnull,\n" +
"\tnew QueryParamList(\n" +
"{1}\t),\n" +
"\t\"{0}\");", queryName, paramsStr);
        }

        /// <summary>
        /// Emits an object literal with one `"name": ""` entry per parameter. The doubled braces in
        /// the format string produce literal braces in the output.
        /// </summary>
        private string generateJavaScriptCode(string queryName, List<EditorQueryParam> paramlist)
        {
            string paramsStr = "";
            foreach (var item in paramlist)
            {
                paramsStr +=
                    "\t\t" +
                    string.Format("\"{0}\": \"\", //{1}", item.ParamName, item.ParamType) +
                            "\r\n";
            }
            if (paramsStr.Length > 0)
            {
                int index = paramsStr.LastIndexOf(",");
                paramsStr = paramsStr.Substring(0, index) + paramsStr.Substring(index + 1, paramsStr.Length - index - 1);
            }
            return string.Format(
"conn.service.StartQuery(\n" +
"\t\"{0}\",\n" +
"\t100,\n" +
"\tnull,\n" +
"\t{{\n" +
"{1}\t}},\n" +
"\t\"{0}\");", queryName, paramsStr);
        }

        /// <summary>
        /// Turns an underscore-separated name into capitalised words, so "GET_USER_LIST" becomes
        /// "GetUserList". Dataset and task variable names are then "dGetUserList" and
        /// "qGetUserList". A name whose only underscores start at index 0, such as "_abc", fails
        /// the &gt; 0 test and is kept as given.
        /// </summary>
        private string generateDelphiCode(string queryName, List<EditorQueryParam> paramlist)
        {
            string queryNameMod = "";

            if (queryName.IndexOf("_")>0)
            {
                // RemoveEmptyEntries drops the empty pieces left by doubled or trailing
                // underscores. That matters because First() on an empty word would throw.
                string [] words = queryName.Split('_', StringSplitOptions.RemoveEmptyEntries);
                foreach (var item in words)
                {
                    string word = item.ToLower();
                    word = word.First().ToString().ToUpper()+word.Substring(1);
                    queryNameMod += word;
                }
            }
            else
            {
                queryNameMod = queryName;
            }


            string dataSetName = "d" + queryNameMod;
            string queryTaskName = "q" + queryNameMod;
            // The statements run in a fixed order: controls off, dataset closed, task bound to the
            // session and dataset, parameters cleared and re-added, query run, cursor moved to the
            // first row if open, controls back on.
            string code = dataSetName + ".DisableControls();\r\n";
            code += dataSetName + ".Close();\r\n";
            code += queryTaskName + ".Session := self.session;\r\n";
            code += queryTaskName + ".ResultDataSet := " + dataSetName + ";\r\n";
            code += queryTaskName + ".ParamsIn.Clear;\r\n";
            string paramsStr = "";
            // Each parameter is a separate AddParamIn statement ending in a semicolon, so no
            // trailing comma needs removing here.
            foreach (var item in paramlist)
            {
                paramsStr +=
                    string.Format(@"{0}.AddParamIn('{1}',''); //{2}",
                        queryTaskName, item.ParamName, item.ParamType) +
                            "\r\n";
            }
            code += paramsStr;

            // The original query name is passed here, not the capitalised form used for the
            // variable names.
            code += string.Format("{0}.QuerySync('{1}',100);\r\n", queryTaskName,queryName);
            code += string.Format("if {0}.Active then\n\t{0}.First;\r\n", dataSetName);

            code += dataSetName + ".EnableControls();\r\n\r\n";
            return code;
        }

        /// <summary>
        /// Emits a PHP array entry `"name" =&gt; ""` per parameter. In the verbatim string, the
        /// doubled quotes stand for single quote characters.
        /// </summary>
        private string generatePHPCode(string queryName, List<EditorQueryParam> paramlist)
        {
            string paramsStr = "";
            foreach (var item in paramlist)
            {
                paramsStr +=
                    "\t\t\t\t" +
                    string.Format(@"""{0}"" => """", //{1}", item.ParamName, item.ParamType) +
                            "\r\n";
            }
            if (paramsStr.Length > 0)
            {
                int index = paramsStr.LastIndexOf(",");
                paramsStr = paramsStr.Substring(0, index) + paramsStr.Substring(index + 1, paramsStr.Length - index - 1);
            }
            return string.Format(
"$Q->select(\"{0}\",[\r\n" +
"         {1}],100);", queryName, paramsStr);
        }

        /// <summary>
        /// Maps each parameter name to an empty string value, and ToString returns indented JSON. A
        /// repeated parameter name makes JObject.Add throw.
        /// </summary>
        private string generateJSONCode(string queryName, List<EditorQueryParam> paramlist)
        {
            Newtonsoft.Json.Linq.JObject jo = new Newtonsoft.Json.Linq.JObject();
            foreach (var item in paramlist)
            {
                jo.Add(new Newtonsoft.Json.Linq.JProperty(item.ParamName, ""));
            }
            return jo.ToString();
        }

        /// <summary>
        /// Fills all six properties from one call. A property raises change notification only when
        /// its new text differs from the old.
        /// </summary>
        public void Generate(string QueryName, List<EditorQueryParam>  paramlist)
        {
            SharpCode = generateSharpCode(QueryName, paramlist);
            JavaCode = generateJavaCode(QueryName, paramlist);
            JavaScriptCode = generateJavaScriptCode(QueryName, paramlist);
            DelphiCode = generateDelphiCode(QueryName, paramlist);
            PHPCode = generatePHPCode(QueryName, paramlist);
            JSONCode= generateJSONCode(QueryName, paramlist);
        }


    }
}
