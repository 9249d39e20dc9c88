using System;
using System.Linq;
using System.Text;
using TELVINIA.Utils.Security;
using Xunit;

namespace QIPortal.Tests.Portal
{
    public class RC6Tests
    {
        private static byte[] hex(string s) => Enumerable.Range(0, s.Length / 2).Select(i => Convert.ToByte(s.Substring(i * 2, 2), 16)).ToArray();

        [Fact]
        public void DecodesTheRC6ReferenceVector()
        {
            // RC6-32/20/16 test vector of the cipher's specification
            var rc6 = new RC6_QI(hex("0123456789abcdef0112233445566778"), true);
            var plain = hex("02132435465768798a9bacbdcedfe0f1");
            Assert.Equal(Encoding.Unicode.GetString(plain), rc6.Decode(hex("524e192f4715c6231f51f6367ea43f18")));
            Assert.Equal(Encoding.Unicode.GetString(plain), rc6.DecodeQIText(Convert.ToBase64String(hex("524e192f4715c6231f51f6367ea43f18"))));
        }

        [Fact]
        public void RefusesDataThatIsNotWholeBlocksAndAMissingKey()
        {
            var rc6 = new RC6_QI("key", false);
            Assert.Throws<FormatException>(() => rc6.Decode(new byte[10]));
            Assert.Throws<ArgumentNullException>(() => new RC6_QI((byte[])null, true));
        }
    }
}
