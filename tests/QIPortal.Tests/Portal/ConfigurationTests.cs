using System.Xml;
using FENDANIA.Portal;
using QIPortal.Tests.SqlServer;
using TELVINIA.Utils.Data;
using Xunit;

namespace QIPortal.Tests.Portal
{
    [Collection("SqlServer")]
    public class ConfigurationTests
    {
        private readonly StandIn _db;

        public ConfigurationTests(StandIn db)
        {
            _db = db;
        }

        [Fact]
        public void QiConfigurationRowsGoOverTheXmlConfiguration()
        {
            using (var sql = new SqlHelper(_db.ConnectionString))
            {
                sql.ExecSqlNonQuery("IF OBJECT_ID(N'[dbo].[qi_Configuration]') IS NOT NULL DROP TABLE [dbo].[qi_Configuration]");
                sql.ExecSqlNonQuery("CREATE TABLE [dbo].[qi_Configuration] ([Name] nvarchar(200) NOT NULL PRIMARY KEY, [Value] nvarchar(max) NULL)");
                sql.ExecSqlNonQuery("INSERT INTO [dbo].[qi_Configuration] ([Name], [Value]) VALUES ('TemplatesDir', 'fromDb'), ('DbOnly', '1')");
            }
            var xml = new XmlDocument();
            xml.LoadXml("<Configuration><Common><Item Key='TemplatesDir' Value='fromXml'/><Item Key='XmlOnly' Value='x'/></Common>"
                + "<AppConfig><Application Id='FENDANIA.eShop.DNN'><Object Id='FullText'><Item Key='MaxResults' Value='50'/></Object></Application></AppConfig></Configuration>");

            var config = new QIConfigurationManager(_db.ConnectionString, "5038,20", xml);

            Assert.Equal("fromDb", config.GetValue((string)null, "TemplatesDir"));
            Assert.Equal("x", config.GetValue((string)null, "XmlOnly"));
            Assert.Equal("1", config.GetValue((string)null, "DbOnly"));
            Assert.Equal("50", config.GetValue("FullText", "MaxResults"));
            Assert.Null(config.GetValue((string)null, "Missing"));
        }
    }
}
