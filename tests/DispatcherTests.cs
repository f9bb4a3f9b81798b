/*
 * Drives Dispatcher end to end through Frames and checks its replies against the in-memory
 * AKRTransInterface. The tests cover gift-card funding, balance, redemption, reload and reversal,
 * loyalty points, host refusals and unsupported requests, plus how ISL frames and card numbers are
 * parsed. AKRTransInterface keeps its accounts in statics that outlive each test, so each test
 * uses card numbers no other test uses. A card seen for the first time therefore starts at a zero
 * balance.
 */
using System.Globalization;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using AkrWinLibCLR;
using log4net;
using SVCHostAdapter;
using Xunit;
using static Tests.Frames;

namespace Tests
{
    public class DispatcherTests
    {
        /// <summary>
        /// Gives the host code that a declined reply carries: the enum's integer as text.
        /// AKR_RESP_INSUFFICIENT_FUNDS, third in the list counting from zero, gives "2", and
        /// AKR_RESP_BAD_TXN_FOR_ACCT gives "17".
        /// </summary>
        private static string Host(AKRTransResponseCodes code)
        {
            return ((int)code).ToString();
        }

        [Fact]
        public void IslRequest_IsAnsweredAsUnsupported()
        {
            // The body begins with a field separator, then sequence number 01, a space where the
            // retransmit flag goes, the action SALE and one parameter. The reply names the action
            // with -failure added.
            byte[] reply = Dispatch(Frame("HDR", "\x1c" + "01 SALE\x1c" + "12\x1c"));

            ISLMessage msg = (ISLMessage)ISLMessageBase.ParseBytes(reply, reply.Length);
            Assert.Equal("SALE-failure", msg.Action);
            Assert.Equal("Unsupported action: SALE", msg.Parameters[0]);
        }

        [Fact]
        public void FundGiftCard_AddsToTheBalance()
        {
            // SV_ISSUE and SV_ACTIVATE both add to the gift balance: 25 plus 5 gives the 30
            // checked below, while the reply's Amount holds only this call's 5.
            Send("SV_ISSUE", "6000005", "<Amount>25.00</Amount>");
            SVCMessage reply = Send("SV_ACTIVATE", "6000005", "<Amount>5.00</Amount>");

            Assert.Equal("A", reply.ResponseCode.Code);
            Assert.Equal(5.0, reply.Amount);
            Assert.Equal(30.0, reply.AccountBalance);
            Assert.Equal(30.0, reply.LocalBalance);
            // Item type and number come from the MicrosFundGCId "M5001" in Frames.Settings, split
            // after its first character.
            Assert.Equal("M", reply.ItemType);
            Assert.Equal("5001", reply.ItemNumber);
            Assert.False(string.IsNullOrEmpty(reply.AuthorizationCode));
            Assert.Equal("Gift card funded with $5.00", reply.DisplayMessage);

            // A header with no target is answered too
            reply = Reply(Dispatch(Frame("POS1", SvcBody("SV_ISSUE", "6000005", "<Amount>1.00</Amount>"))));
            Assert.Equal(31.0, reply.AccountBalance);

            // Amounts go to the host and come back with a decimal point whatever the regional settings
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // de-DE writes decimals with a comma, so this checks that "12.50" still reaches
                // AKRTransInterface, which parses with the invariant culture, as twelve and a
                // half. The finally restores the thread's culture for later tests.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                Assert.Equal(12.5, Send("SV_ISSUE", "6000018", "<Amount>12.50</Amount>").AccountBalance);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void GiftCardBalance_IsTheFundedAmount()
        {
            Send("SV_ISSUE", "6000006", "<Amount>25.00</Amount>");
            SVCMessage reply = Send("SV_BALANCE_INQUIRY", "6000006");

            Assert.Equal("A", reply.ResponseCode.Code);
            Assert.Equal(25.0, reply.AccountBalance);
            Assert.Equal(1.0, reply.ExchangeRate);
        }

        [Fact]
        public void Redemption_LowersTheBalance()
        {
            Send("SV_ISSUE", "6000007", "<Amount>25.00</Amount>");
            SVCMessage reply = Send("SV_REDEMPTION", "6000007", "<Amount>10.00</Amount>");

            Assert.Equal("A", reply.ResponseCode.Code);
            Assert.Equal(15.0, reply.AccountBalance);
            // Redemptions carry MicrosRedeemGCId "T501" as type T and number 501, unlike funding's
            // M and 5001.
            Assert.Equal("T", reply.ItemType);
            Assert.Equal("501", reply.ItemNumber);
        }

        [Fact]
        public void Reload_RaisesTheBalance()
        {
            Send("SV_ISSUE", "6000008", "<Amount>25.00</Amount>");
            SVCMessage reply = Send("SV_RELOAD", "6000008", "<Amount>10.00</Amount>");

            Assert.Equal("A", reply.ResponseCode.Code);
            Assert.Equal(35.0, reply.AccountBalance);
        }

        [Fact]
        public void Reversal_UndoesTheNamedTransaction()
        {
            Send("SV_ISSUE", "6000009", "<Amount>25.00</Amount>");
            // Reversal N marks an ordinary redemption; its AuthorizationCode is what the reversal
            // below names.
            SVCMessage spent = Send("SV_REDEMPTION", "6000009", "<Amount>10.00</Amount><Reversal>N</Reversal>");
            Assert.Equal(15.0, spent.AccountBalance);
            // This points call on another card sits between the redemption and its reversal. The
            // item check below would therefore catch a reply built from this call's 5002. It also
            // leaves 20 points on 7000009 for the last check.
            Send("POINT_ISSUE", "7000009", "<Amount>20.00</Amount>");
            string undo = "<Amount>10.00</Amount><Reversal>Y</Reversal><AuthorizationCode>" + spent.AuthorizationCode + "</AuthorizationCode>";

            // The reversal repeats the request code with Y and the code. AKRTransInterface negates
            // the stored -10, so 15 + 10 = 25, and it marks the original as reversed.
            SVCMessage reply = Send("SV_REDEMPTION", "6000009", undo);
            Assert.Equal("A", reply.ResponseCode.Code);
            Assert.Equal("Transaction Reversed", reply.DisplayMessage);
            Assert.Equal(25.0, reply.AccountBalance);
            // The item of the transaction undone, not of the last call
            Assert.Equal("501", reply.ItemNumber);

            // The same transaction can't be undone twice
            reply = Send("SV_REDEMPTION", "6000009", undo);
            // AKRTransInterface refuses the second try because the original is already marked
            // reversed; the reply declines it with D.
            Assert.Equal("D", reply.ResponseCode.Code);
            Assert.Equal(Host(AKRTransResponseCodes.AKR_RESP_BAD_TXN_FOR_ACCT), reply.ResponseCode.HostCode);

            // Points are undone on the loyalty balance
            string earned = Send("POINT_ISSUE", "7000009", "<Amount>5.00</Amount>").AuthorizationCode;
            // No Amount is sent: AKRTransInterface takes the change to undo from the stored
            // transaction, so 20 + 5 = 25 goes back to 20.
            reply = Send("POINT_ISSUE", "7000009", "<Reversal>Y</Reversal><AuthorizationCode>" + earned + "</AuthorizationCode>");
            Assert.Equal(20.0, reply.AccountBalance);
        }

        [Fact]
        public void PointsBalance_IsTheEarnedPoints()
        {
            Send("POINT_ISSUE", "7000010", "<Amount>40.00</Amount>");
            SVCMessage reply = Send("POINT_BALANCE", "7000010");

            Assert.Equal("A", reply.ResponseCode.Code);
            Assert.Equal(40.0, reply.AccountBalance);
        }

        [Fact]
        public void EarnPoints_RaisesThePoints()
        {
            Send("POINT_ISSUE", "7000011", "<Amount>20.00</Amount>");
            // Earned amounts are floored to whole points, so 12.50 adds 12 and the balance is 20 +
            // 12 = 32, not 32.5.
            SVCMessage reply = Send("POINT_ISSUE", "7000011", "<Amount>12.50</Amount>");

            Assert.Equal("A", reply.ResponseCode.Code);
            Assert.Equal(32.0, reply.AccountBalance);
            Assert.Equal("M", reply.ItemType);
            // Earning uses MicrosIssuePtsId "M5002".
            Assert.Equal("5002", reply.ItemNumber);
        }

        [Fact]
        public void RedeemPoints_LowersThePoints()
        {
            Send("POINT_ISSUE", "7000012", "<Amount>20.00</Amount>");
            // Points are redeemed as a whole number: 20 − 5 leaves 15, and the item comes from
            // MicrosRedeemPtsId "T502".
            SVCMessage reply = Send("POINT_REDEMPTION", "7000012", "<Amount>5</Amount>");

            Assert.Equal("A", reply.ResponseCode.Code);
            Assert.Equal(15.0, reply.AccountBalance);
            Assert.Equal("T", reply.ItemType);
            Assert.Equal("502", reply.ItemNumber);
        }

        [Theory]
        [InlineData("SV_BALANCE_INQUIRY", "6999999", "", AKRTransResponseCodes.AKR_RESP_NOT_VALID_ACCOUNTNUMBER, "Account number is not valid!")]
        [InlineData("SV_REDEMPTION", "6000013", "<Amount>999.00</Amount>", AKRTransResponseCodes.AKR_RESP_INSUFFICIENT_FUNDS, "Card does not have sufficient funds!")]
        [InlineData("SV_ISSUE", "", "<Amount>5.00</Amount>", AKRTransResponseCodes.AKR_RESP_NUMBER_MISSING, "Card number is missing!")]
        [InlineData("POINT_REDEMPTION", "7999999", "<Amount>5</Amount>", AKRTransResponseCodes.AKR_RESP_NOTREGISTERED_LOYALTYALLOWURESGES_ERROR, "Redemption for unregistered Loyalty Card is not allowed.")]
        public void HostRefusal_IsDeclinedWithTheHostsCode(string code, string card, string fields, AKRTransResponseCodes refusal, string message)
        {
            // Every case first funds 6000013, so the insufficient-funds case has a real account.
            // Over the four cases that card reaches at most 100, still below the 999 asked for.
            // The other cases name a card never funded or an empty one, which AKRTransInterface
            // refuses as an unknown account, an unregistered loyalty card or a missing number.
            Send("SV_ISSUE", "6000013", "<Amount>25.00</Amount>");
            SVCMessage reply = Send(code, card, fields);

            Assert.Equal("D", reply.ResponseCode.Code);
            Assert.Equal(Host(refusal), reply.ResponseCode.HostCode);
            Assert.Equal(message, reply.DisplayMessage);
        }

        [Fact]
        public void UnsupportedRequest_IsAnError()
        {
            // An unsupported request code comes back as an error, E, with host code -1. That value
            // lies outside the host's response codes, which start at 0.
            SVCMessage reply = Send("SV_CASHOUT", "6000014", "<Amount>5.00</Amount>");

            Assert.Equal("E", reply.ResponseCode.Code);
            Assert.Equal("-1", reply.ResponseCode.HostCode);
            Assert.Equal("Unsupported", reply.DisplayMessage);
        }

        [Fact]
        public void ConfigurationRequest_GetsAnEmptyMessage()
        {
            // LOAD_CFG has an empty card and no fields. The reply must keep the two-part header
            // and hold an SVCMessage element with no children.
            byte[] reply = Dispatch(Frame("POS1\x1c" + "BRABEZO", SvcBody("LOAD_CFG", "", "")));

            string text = Encoding.ASCII.GetString(reply);
            Assert.StartsWith("\x01POS1\x1c" + "BRABEZO\x02", text);
            Assert.EndsWith("\x03\x04", text);
            // The XML starts at the first '<' after the declaration's "?>". The trailing ETX and
            // EOT are trimmed because XElement.Parse would reject them.
            XElement root = XElement.Parse(text.Substring(text.IndexOf('<', text.IndexOf("?>"))).TrimEnd('\x03', '\x04'));
            Assert.Equal("SVCMessage", root.Name.LocalName);
            Assert.Empty(root.Elements());
        }

        [Fact]
        public void ParseBytes_RefusesABrokenFrame()
        {
            byte[] good = Frame("HDR", "\x1c" + "01 SALE\x1c");
            // Each broken frame lacks one control byte: the trailing EOT here, the leading SOH on
            // the next line.
            byte[] noEot = Encoding.ASCII.GetBytes("\x01HDR\x02\x1c" + "01 SALE\x1c\x03");
            byte[] noSoh = Encoding.ASCII.GetBytes("HDR\x02\x1c" + "01 SALE\x1c\x03\x04");

            Assert.Null(ISLMessageBase.ParseBytes(null, 1));
            // A count larger than the buffer gives null.
            Assert.Null(ISLMessageBase.ParseBytes(good, good.Length + 1));
            Assert.Null(ISLMessageBase.ParseBytes(noEot, noEot.Length));
            Assert.Null(ISLMessageBase.ParseBytes(noSoh, noSoh.Length));
            // Only the first count bytes are read
            byte[] padded = new byte[good.Length + 8];
            // Eight zero bytes follow the frame; with the count set to the frame's length, they
            // are ignored and the frame parses.
            good.CopyTo(padded, 0);
            Assert.IsType<ISLMessage>(ISLMessageBase.ParseBytes(padded, good.Length));
        }

        [Fact]
        public void ParseBytes_SplitsTheIslFields()
        {
            // After the leading separator come the two-digit sequence number 07, the retransmit
            // flag R and the action. "12" and the empty field between two separators become
            // parameters; the text after the last separator is not one.
            byte[] frame = Frame("HDR", "\x1c" + "07RSALE\x1c" + "12\x1c\x1c" + "dropped");

            ISLMessage msg = (ISLMessage)ISLMessageBase.ParseBytes(frame, frame.Length);
            Assert.Equal("HDR", msg.Target);
            Assert.Equal("07", msg.AppSeqNo);
            Assert.True(msg.IsRetransmitted);
            Assert.Equal("SALE", msg.Action);
            Assert.Equal(new[] { "12", "" }, msg.Parameters);
        }

        [Fact]
        public void CardNumber_IsTakenFromTrack2BeforeSvan()
        {
            // When Track2 is present, its digits before '=' win over SVAN; without Track2, SVAN is
            // used.
            Assert.Equal("6000015", new SVCMessage { SVAN = "6000016", Track2 = "6000015=2512" }.CardNum(Log));
            Assert.Equal("6000016", new SVCMessage { SVAN = "6000016" }.CardNum(Log));
        }
    }
}
