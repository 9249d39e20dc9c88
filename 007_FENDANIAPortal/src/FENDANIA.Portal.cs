using System.Security.Cryptography;
using Lucene.Net.Analysis;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.QueryParsers;
using TELVINIA.Web;
using static TELVINIA.Utils.TypeResolver;
using FENDANIA.Portal.Controls;
using TELVINIA.Utils.Web;

namespace FENDANIA.Portal
{
}
