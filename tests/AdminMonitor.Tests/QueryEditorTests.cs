/*
 * Tests the SQL parameter scanner with its merge into an editable parameter list, and the
 * generator that turns a query name and parameters into call snippets for several languages. Each
 * test builds its own instances, so no state is shared.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using AdminMonitor.MainPages.QueryEditor;
using CarabiServerAPI.SystemTasks.AdminTasks;
using Xunit;

namespace AdminMonitor.Tests
{
    public class QueryEditorTests
    {
        [Fact]
        public void ParserFindsParametersOutsideCommentsAndMergesOnlyNewOnes()
        {
            SQLParser parser = new SQLParser();
            List<string> found = parser.sqlScanParametersList(
                "select * from t /* :hidden */ where a = :city -- :note\n and b = :Limit or c = :city");
            // The expected result leaves out :hidden and :note, which sit inside comments, and
            // lists the repeated :city once, in first-seen order.
            Assert.Equal(new[] { "city", "Limit" }, found);

            ObservableCollection<EditorQueryParam> list = new ObservableCollection<EditorQueryParam> { new EditorQueryParam("CITY", "number", "out") };
            // The existing "CITY" counts as a match for "city", so only Limit is appended, with
            // default type varchar and direction in.
            parser.sqlMergeParameters(list, found);
            Assert.Equal(2, list.Count);
            Assert.Equal(("Limit", "varchar", "in"), (list[1].ParamName, list[1].ParamType, list[1].ParamDir));
        }

        [Fact]
        public void GeneratorWritesEveryLanguageWithTheParameters()
        {
            QueryCodeGenerator generator = new QueryCodeGenerator();
            generator.Generate("GET_ORDER_LIST", new List<EditorQueryParam>
            {
                new EditorQueryParam("customer", "varchar", "in"),
                new EditorQueryParam("since", "date", "in")
            });

            Assert.Contains("new QueryTask(\"GET_ORDER_LIST\"", generator.SharpCode);
            // This pins the exact spacing and CRLF of the C# output.
            Assert.Contains("\"since\", \r\n                                                \"\") //date", generator.SharpCode);
            Assert.Contains("qGetOrderList.AddParamIn('customer',''); //varchar", generator.DelphiCode);
            Assert.Contains("conn.service.StartQuery(\n\t\"GET_ORDER_LIST\"", generator.JavaCode);
            Assert.Contains("\"customer\" => \"\", //varchar", generator.PHPCode);
            // Parameters are joined with CRLF, and the last one has no trailing comma.
            Assert.Equal("conn.service.StartQuery(\n\t\"GET_ORDER_LIST\",\n\t100,\n\tnull,\n\t{\n" +
                         "\t\t\"customer\": \"\", //varchar\r\n\t\t\"since\": \"\" //date\r\n\t},\n\t\"GET_ORDER_LIST\");",
                         generator.JavaScriptCode);
            Assert.Contains("\"since\": \"\"", generator.JSONCode);
        }
    }
}
