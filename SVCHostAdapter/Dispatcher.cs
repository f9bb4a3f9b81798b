/*
 * Turns parsed point-of-sale requests into calls on one shared BrabezoService and builds reply
 * messages from the results. Both DispatchRequest overloads hold the same lock for the whole
 * request, so requests from concurrent client threads run one at a time, and the static fields
 * they write are touched only under that lock. An SVC request is routed by its request code and,
 * for money and points movements, by its Reversal flag to a private handler. Each handler calls
 * one service method, copies the returned balances into the response and, on success, adds the
 * configured item type and number. Service refusals become DataCenter errors and exceptions become
 * HostAdapter errors. If a request reaches the service before Initialize, the service is built
 * from default parameters and a later Initialize changes nothing.
 */
namespace SVCHostAdapter
{
    using System;
    using AlteNor;
    using System.Security.Cryptography;
    using System.Net.Sockets;
    using System.Threading;
    using Newtonsoft.Json.Linq;
    using Newtonsoft.Json;
    using System.IO.Ports;
    using log4net; 


    public static class Dispatcher
    {
        /// <summary>
        /// These are single-character item types; the literal "T" that VoidGiftCardTransaction
        /// writes has the same value as MICROS_TENDER_MEDIA_TYPE.
        /// </summary>
        public const string MICROS_MENU_ITEM_TYPE = "M";
        public const string MICROS_TENDER_MEDIA_TYPE = "T";
        
        // Data fields
        private static string _lastSVCS_SequenceNo = string.Empty;
        /// <summary>
        /// These fields and _lastSVCS_SequenceNo above are written only by the SVC DispatchRequest,
        /// under the request lock. They hold the control fields of the most recent SVC request, and
        /// ISL requests leave them unchanged.
        /// </summary>
        private static string _lastSVCS_ReTransmit = string.Empty;
        private static string _lastSVCS_Version = string.Empty;
        private static string _lastSVCS_Language = string.Empty;
        private static string _lastSVCS_Currency = string.Empty;
        private static string _lastSVCS_HostName = string.Empty;
        private static int _lastSVCS_Timeout = 0;

        /// <summary>
        /// _lockSvcObj guards only the lazy creation in theBrabezoService, while _lockReqObj
        /// serialises whole requests across both DispatchRequest overloads.
        /// </summary>
        private static object _lockSvcObj = new object();
        private static object _lockReqObj = new object();
        private static log4net.ILog _logger = null;

        /// <summary>
        /// The service stays null until Initialize or the first use of theBrabezoService creates
        /// it, and after that it is never replaced.
        /// </summary>
        private static BrabezoService _brabezoSvc = null;
        /// <summary>
        /// This starts as default parameters so the lazy property can still build a service without
        /// Initialize. GetMicrosItemFromConfig also reads the configured item settings from it.
        /// </summary>
        private static BrabezoServerParameters _brabezoParams = new BrabezoServerParameters();

        /// <summary>
        /// These are scratch outputs of GetMicrosItemFromConfig that each successful handler
        /// rewrites and then copies into its response. They are shared by all requests, which is
        /// why those requests must stay serialised under _lockReqObj.
        /// </summary>
        private static string _itemType;
        private static string _itemNumber;


        /// <summary>
        /// Returns the shared service, creating it on first use from the current _brabezoParams and
        /// _logger if Initialize has not already done so. The null check runs inside _lockSvcObj,
        /// so two callers of this property cannot both create one.
        /// </summary>
        private static BrabezoService theBrabezoService
        {
            get
            {
                lock (_lockSvcObj)
                {
                    if (_brabezoSvc == null)
                    {
                        _brabezoSvc = new BrabezoService(_brabezoParams, _logger);
                    }
                }

                return _brabezoSvc;
            }
        }

        // PUBLIC METHODS
        public static void Initialize(BrabezoServerParameters serverParams, ILog logger)
        {
            // Only a call made while no service exists takes effect. Later calls, or a call after
            // theBrabezoService has already created a service, leave the logger, parameters and
            // service unchanged.
            if (_brabezoSvc == null)
            {
                // Assign the logger and accessory objects
                _logger = logger;
                _brabezoParams = serverParams;

                // Instantiate the Brabezo Service that will be used to call the Brabezo Server API
                _brabezoSvc = new BrabezoService(_brabezoParams, _logger);
            }
        }

        /// <summary>
        /// Every ISL action, including the one named case label, reaches the shared default body.
        /// It gets a "failure" response naming the action; for example, action "Balance" gives
        /// "Unsupported action: Balance".
        /// </summary>
        public static ISLMessage DispatchRequest(ISLMessage requestMsg)
        {
            lock (_lockReqObj)
            {
                try
                {
                    if (requestMsg == null)
                        throw new Exception("Invalid request: message object is not valid");

                    ISLMessage responseISLMsg = null;

                    switch (requestMsg.Action.Trim())
                    {
                        // ISL funcionality not supported by Brabezo
                        case "xxxx-xxxx": // FundGiftCardAsIsland
                        default:
                            // Send back error as response
                            responseISLMsg = requestMsg.ConvertToResponse("failure", "Unsupported action: " + requestMsg.Action);
                            break;
                    }

                    return responseISLMsg;
                } 
                catch (Exception ex)
                {
                    return requestMsg.ConvertToResponse("failure", ex.Message);
                }
            }
        }

        /// <summary>
        /// Handles one SVC request under _lockReqObj. It records the request's control fields,
        /// defaults a blank Reversal to "N", then picks a handler by the trimmed RequestCode. Any
        /// exception, including the one thrown for a null request, becomes a HostAdapter error
        /// built by the static GetErrorMessage, because the request itself may not exist to
        /// convert.
        /// </summary>
        public static SVCMessage DispatchRequest(SVCMessage requestMsg)
        {
            lock (_lockReqObj)
            {
                try
                {
                    if (requestMsg == null)
                        throw new Exception("Invalid request: message is NULL");

                    // Save the SVCS message control fields
                    _lastSVCS_SequenceNo = requestMsg.Sequence;
                    _lastSVCS_ReTransmit = requestMsg.Retransmit;
                    _lastSVCS_Timeout = requestMsg.Timeout;
                    _lastSVCS_Version = requestMsg.Version;
                    _lastSVCS_Language = requestMsg.Language;
                    _lastSVCS_Currency = requestMsg.Currency;
                    _lastSVCS_HostName = requestMsg.HostName;

                    // The Reversal checks below call Trim on this field, so writing "N" here keeps
                    // a null or blank Reversal from throwing and treats it as a normal,
                    // non-reversal request.
                    if (string.IsNullOrWhiteSpace(requestMsg.Reversal))
                        requestMsg.Reversal = "N";

                    SVCMessage responseSVCMsg = null;

                    // RequestCode is trimmed but not upper-cased, so "sv_issue" or any other
                    // casing falls to the default Unsupported reply.
                    switch (requestMsg.RequestCode.Trim())
                    {
                        // LOAD_CFG leaves responseSVCMsg null, so the caller receives null as the
                        // response.
                        case "LOAD_CFG":
                            break;

                        // ************************ GIFT CARD FUNCTIONS ************************

                        // Micros FCCallValueCardIssue
                        case "SV_ISSUE":
                        // Micros FCCallValueCardActivate
                        case "SV_ACTIVATE":
                            // Reversal is compared after Trim and ToUpper, so "n" or " N " makes a
                            // normal issue. Any other value, such as "Y", reverses the earlier
                            // transaction instead. Issue and activate both fund the card.
                            if (requestMsg.Reversal.Trim().ToUpper() == "N")
                                responseSVCMsg = FundSVAccount(requestMsg);
                            else
                                responseSVCMsg = VoidGiftCardTransaction(requestMsg, BrabezoTransactionItemEnum.FundGiftCard);
                            break;

                        // Micros FCCallValueCardBalance
                        case "SV_BALANCE_INQUIRY":
                            responseSVCMsg = GetSVAccountBalance(requestMsg);
                            break;

                        // Micros FCCallValueCardReload
                        case "SV_RELOAD":
                            // A reload is a credit: RedeemSVAccount with credit true calls
                            // FundGiftCard. Its reversal passes RedeemGiftCard, which only sets
                            // the configured item number in the reply and makes it report the gift
                            // card balance.
                            if (requestMsg.Reversal.Trim().ToUpper() == "N")
                                responseSVCMsg = RedeemSVAccount(requestMsg, true);
                            else
                                responseSVCMsg = VoidGiftCardTransaction(requestMsg, BrabezoTransactionItemEnum.RedeemGiftCard);
                            break;

                        // Micros FCCallValueCardRedemption
                        case "SV_REDEMPTION":
                            // A redemption is the debit path, where credit false calls
                            // GiftCardRedemption. Its reversal is the same call as a reload
                            // reversal.
                            if (requestMsg.Reversal.Trim().ToUpper() == "N")
                                responseSVCMsg = RedeemSVAccount(requestMsg, false);
                            else
                                responseSVCMsg = VoidGiftCardTransaction(requestMsg, BrabezoTransactionItemEnum.RedeemGiftCard);
                            break;

                        // ************************ LOYALTY FUNCTIONS ************************

                        // Micros FCCallLoyaltyCardBalance
                        case "POINT_BALANCE":
                            responseSVCMsg = GetPointBalance(requestMsg);
                            break;

                        // Micros FCCallLoyaltyCardIssue
                        // Earn loyalty
                        case "POINT_ISSUE":
                            // Points reversals also go through VoidGiftCardTransaction. Passing
                            // IssuePoints or RedeemPoints selects the configured points item for
                            // the reply.
                            if (requestMsg.Reversal.Trim().ToUpper() == "N")
                                responseSVCMsg = EarnPoints(requestMsg);
                            else
                                responseSVCMsg = VoidGiftCardTransaction(requestMsg, BrabezoTransactionItemEnum.IssuePoints);
                            break;

                        // Micros FCCallLoyaltyCardRedemption
                        // Redeem loyalty
                        case "POINT_REDEMPTION":
                            if (requestMsg.Reversal.Trim().ToUpper() == "N")
                                responseSVCMsg = RedeemPoints(requestMsg);
                            else
                                responseSVCMsg = VoidGiftCardTransaction(requestMsg, BrabezoTransactionItemEnum.RedeemPoints);
                            break;

                        // ************************ COUPON FUNCTIONS ************************
                        case "SV_CASHOUT":
                        // These coupon, cash-out and transfer codes share the default body and are
                        // answered as Unsupported with code "-1".
                        case "SV_MANUAL_REDEMPTION":
                        case "SV_BALANCE_TRANSFER":
                        case "SV_REDEMPTION_AUTH":
                        case "SV_ACCEPT_COUPON":
                        case "SV_ISSUE_COUPON":

                        default:
                            // Send back error as response
                            responseSVCMsg = requestMsg.ConvertToErrorResponse(FailureType.HostAdapter, "-1", "Unsupported");
                            break;
                    }

                    return responseSVCMsg;
                }
                catch (Exception ex)
                {
                    return SVCMessage.GetErrorMessage(FailureType.HostAdapter, "-1", ex.Message);
                }
            }
        }

        // PRIVATE METHODS

        private static void GetMicrosItemFromConfig(BrabezoTransactionItemEnum item, out string itemType, out string itemId)
        {
            // Splits the configured setting for the item into a one-character type and the
            // remaining id; for example, "M1234" gives type "M" and id "1234".
            string itemSetting = String.Empty;

            // An enum value other than these four leaves the setting empty, and the fallback below
            // then replaces it.
            switch (item)
            {
                case BrabezoTransactionItemEnum.FundGiftCard:
                    itemSetting = _brabezoParams.MicrosFundGCId;
                    break;
                case BrabezoTransactionItemEnum.RedeemGiftCard:
                    itemSetting = _brabezoParams.MicrosRedeemGCId;
                    break;
                case BrabezoTransactionItemEnum.IssuePoints:
                    itemSetting = _brabezoParams.MicrosIssuePtsId;
                    break;
                case BrabezoTransactionItemEnum.RedeemPoints:
                    itemSetting = _brabezoParams.MicrosRedeemPtsId;
                    break;
            }

            // An empty, whitespace or one-character setting falls back to "XO", giving type "X"
            // and id "O". The length check keeps both parts non-empty, because a setting of "M"
            // alone would otherwise give an empty id.
            if (string.IsNullOrWhiteSpace(itemSetting) || itemSetting.Length < 2)
                itemSetting = "XO";

            itemType = itemSetting.Substring(0, 1);
            itemId = itemSetting.Substring(1);
        }

        /// <summary>
        /// Credits the card with the request Amount through FundGiftCard. On success it answers
        /// with the processed amount, the new gift card balance in both balance fields, the
        /// FundGiftCard item, and the service's TransactionId as AuthorizationCode, which is the
        /// value VoidGiftCardTransaction reads from a reversal request.
        /// </summary>
        private static SVCMessage FundSVAccount(SVCMessage request)
        {
            try
            {
                SVCMessage responseMsg = null;
                AccountBalances balances = null;

                BrabezoError brabezoError = null;

                string giftCardNum = request.CardNum(_logger);

                // Convert.ToDecimal throws on an amount it cannot convert, and that exception
                // lands in the catch below.
                decimal amount = Convert.ToDecimal(request.Amount);

                _logger.DebugFormat("Funding gift card {0} for ${1}", giftCardNum, amount);

                bool result = theBrabezoService.FundGiftCard(giftCardNum, amount, out balances, out brabezoError);
                if (result == true)
                {
                    _logger.Debug("Gift card successfully funded!");

                    // For example, a Processed value of 25 formats as "Gift card funded with
                    // $25.00".
                    responseMsg = request.ConvertToSuccessResponse(String.Format("Gift card funded with ${0:F2}", balances.Processed));
                    responseMsg.SVAN = request.SVAN;
                    responseMsg.Track2 = request.Track2;
                    responseMsg.Amount = Convert.ToDouble(balances.Processed);
                    responseMsg.AccountBalance = Convert.ToDouble(balances.GiftCard);
                    responseMsg.LocalBalance = Convert.ToDouble(balances.GiftCard);
                    GetMicrosItemFromConfig(BrabezoTransactionItemEnum.FundGiftCard, out _itemType, out _itemNumber);
                    responseMsg.ItemType = _itemType;
                    responseMsg.ItemNumber = _itemNumber;
                    responseMsg.AuthorizationCode = balances.TransactionId;
                }
                else
                {
                    _logger.ErrorFormat("FundGiftCard returned FALSE for account# {0} and amount ${1}", giftCardNum, amount);

                    // A false result turns the service's error code and message into a DataCenter
                    // failure.
                    responseMsg = request.ConvertToErrorResponse(FailureType.DataCenter, brabezoError.SCode, brabezoError.Message);
                }

                return responseMsg;
            }
            catch (Exception ex)
            {
                _logger.Error("Exception: ", ex);
                // Unlike the other handlers, an exception here replies with code "RESEND" and a
                // fixed message rather than "-1" and the exception text. The exception itself is
                // only logged.
                return request.ConvertToErrorResponse(FailureType.HostAdapter, "RESEND", "Funding gift card FAILED!");
            }
        }

        /// <summary>
        /// Looks up the card through CheckBalance and reports the gift card balance in Amount,
        /// AccountBalance and LocalBalance, with the exchange rate fixed at 1. Nothing moves, so no
        /// item or authorization code is set.
        /// </summary>
        private static SVCMessage GetSVAccountBalance(SVCMessage request)
        {
            try
            {
                BrabezoError brabezoError = null;

                SVCMessage responseMsg = null;
                AccountBalances balances = null;

                string giftCardNum = request.CardNum(_logger);

                bool result = theBrabezoService.CheckBalance(giftCardNum, out balances, out brabezoError);
                if (result == true)
                {
                    responseMsg = request.ConvertToSuccessResponse(String.Format("Gift card balance = ${0:F2}", balances.GiftCard));
                    responseMsg.SVAN = request.SVAN;
                    responseMsg.Track2 = request.Track2;
                    responseMsg.Amount = Convert.ToDouble(balances.GiftCard);
                    responseMsg.AccountBalance = Convert.ToDouble(balances.GiftCard);
                    responseMsg.LocalBalance = Convert.ToDouble(balances.GiftCard);
                    responseMsg.ExchangeRate = 1.0000;
                }
                else
                {
                    _logger.ErrorFormat("CheckBalance returned FALSE for account # {0}", giftCardNum);

                    responseMsg = request.ConvertToErrorResponse(FailureType.DataCenter, brabezoError.SCode, brabezoError.Message);
                } 

                return responseMsg;
            }
            catch (Exception ex)
            {
                // Any exception becomes a HostAdapter error with code "-1" and the exception
                // message.
                return request.ConvertToErrorResponse(FailureType.HostAdapter, "-1", ex.Message);
            }
        }

        /// <summary>
        /// One handler serves both directions: credit true funds the card and credit false redeems
        /// from it. In both cases the reply text and configured item are those of a redemption,
        /// with the processed amount and the new gift card balance.
        /// </summary>
        private static SVCMessage RedeemSVAccount(SVCMessage request, bool credit)
        {
            try
            {
                BrabezoError brabezoError = null;

                SVCMessage responseMsg = null;
                AccountBalances balances = null;

                string giftCardNum = request.CardNum(_logger);

                decimal amount = Convert.ToDecimal(request.Amount);

                // Both service calls fill balances and brabezoError through the same out
                // parameters, so the code after this line does not depend on which direction was
                // taken.
                bool result = credit ? theBrabezoService.FundGiftCard(giftCardNum, amount, out balances, out brabezoError) : theBrabezoService.GiftCardRedemption(giftCardNum, amount, out balances, out brabezoError);
                if (result == true)
                {
                    // For example, a Processed value of 10.5 gives "$10.50 successfully
                    // redeemed.".
                    responseMsg = request.ConvertToSuccessResponse(String.Format("${0:F2} successfully redeemed.", balances.Processed));
                    responseMsg.SVAN = request.SVAN;
                    responseMsg.Track2 = request.Track2;
                    responseMsg.Amount = Convert.ToDouble(balances.Processed);
                    responseMsg.AccountBalance = Convert.ToDouble(balances.GiftCard);
                    responseMsg.LocalBalance = Convert.ToDouble(balances.GiftCard);
                    GetMicrosItemFromConfig(BrabezoTransactionItemEnum.RedeemGiftCard, out _itemType, out _itemNumber);
                    responseMsg.ItemType = _itemType;
                    responseMsg.ItemNumber = _itemNumber;
                    responseMsg.AuthorizationCode = balances.TransactionId;
                }
                else
                {
                    _logger.ErrorFormat("GiftCardRedemption returned FALSE for account # {0} and amount ${1}", giftCardNum, amount);

                    responseMsg = request.ConvertToErrorResponse(FailureType.DataCenter, brabezoError.SCode, brabezoError.Message);
                }

                return responseMsg;
            }
            catch (Exception ex)
            {
                return request.ConvertToErrorResponse(FailureType.HostAdapter, "-1", ex.Message);
            }
        }

        /// <summary>
        /// Reverses the transaction named by the request's AuthorizationCode on the given card
        /// through TransactionReversal. The item argument only shapes the reply: it picks which
        /// balance is reported and which configured item number is returned.
        /// </summary>
        private static SVCMessage VoidGiftCardTransaction(SVCMessage request, BrabezoTransactionItemEnum item)
        {
            BrabezoError brabezoError = null;

            SVCMessage responseMsg = null;
            AccountBalances balances = null;

            try
            {
                // SVAN is the same as a swiped card number
                string giftCardNum = request.CardNum(_logger); 

                // The transaction to undo is identified by the request's AuthorizationCode, the
                // same field that successful fund, redeem, earn and points-redeem responses fill
                // with the service's TransactionId.
                bool result = theBrabezoService.TransactionReversal(giftCardNum, request.AuthorizationCode, out balances, out brabezoError);
                if (result == true)
                {
                    responseMsg = request.ConvertToSuccessResponse("Transaction Reversed");
                    responseMsg.SVAN = request.SVAN;
                    responseMsg.Track2 = request.Track2;
                    responseMsg.Amount = Convert.ToDouble(balances.Processed);
                    // A points transaction is undone on the loyalty balance, the rest on the gift card
                    decimal balance = item == BrabezoTransactionItemEnum.IssuePoints || item == BrabezoTransactionItemEnum.RedeemPoints ? balances.LoyaltyPoints : balances.GiftCard;
                    responseMsg.AccountBalance = Convert.ToDouble(balance);
                    responseMsg.LocalBalance = Convert.ToDouble(balance);
                    GetMicrosItemFromConfig(item, out _itemType, out _itemNumber);
                    // ItemType is the literal "T" here whatever type the configuration holds; only
                    // the item number comes from GetMicrosItemFromConfig.
                    responseMsg.ItemType = "T";
                    responseMsg.ItemNumber = _itemNumber;
                    // A new response code object with Code "A" is assigned, replacing whatever
                    // ConvertToSuccessResponse set.
                    responseMsg.ResponseCode = new SVCResponseCode();
                    responseMsg.ResponseCode.Code = "A";
                }
                else
                {
                    _logger.ErrorFormat("Transaction Reversal returned false for transaction id {0}", request.AuthorizationCode);

                    responseMsg = request.ConvertToErrorResponse(FailureType.DataCenter, brabezoError.SCode, brabezoError.Message);
                }
            }
            catch (Exception ex)
            {
                // An exception becomes a HostAdapter error with code "-1" and reaches the caller
                // through the single return below.
                responseMsg = request.ConvertToErrorResponse(FailureType.HostAdapter, "-1", ex.Message);         
            }

            return responseMsg;
        }
        
        // LOYALTY POINTS FUNCTIONS
        private static SVCMessage GetPointBalance(SVCMessage request)
        {
            // Uses the same CheckBalance call as the gift card balance, with the card number
            // serving as the rewards member id, but reports LoyaltyPoints in every amount field.
            try
            {
                BrabezoError brabezoError = null;

                SVCMessage responseMsg = null;
                AccountBalances balances = null;

                string rewardsMemberId = request.CardNum(_logger);

                bool result = theBrabezoService.CheckBalance(rewardsMemberId, out balances, out brabezoError);
                if (result == true)
                {
                    // Points are formatted with two decimals and no currency sign; for example,
                    // 120 gives "Loyalty reward balance = 120.00".
                    responseMsg = request.ConvertToSuccessResponse(String.Format("Loyalty reward balance = {0:F2}", balances.LoyaltyPoints));
                    responseMsg.SVAN = request.SVAN;
                    responseMsg.Track2 = request.Track2;
                    responseMsg.Amount = Convert.ToDouble(balances.LoyaltyPoints);
                    responseMsg.AccountBalance = Convert.ToDouble(balances.LoyaltyPoints);
                    responseMsg.LocalBalance = Convert.ToDouble(balances.LoyaltyPoints);
                    responseMsg.ExchangeRate = 1.0000;
                }
                else
                {
                    _logger.ErrorFormat("CheckBalance returned FALSE for account # {0}", rewardsMemberId);

                    responseMsg = request.ConvertToErrorResponse(FailureType.DataCenter, brabezoError.SCode, brabezoError.Message);
                }

                return responseMsg;
            }
            catch (Exception ex)
            {
                return request.ConvertToErrorResponse(FailureType.HostAdapter, "-1", ex.Message);
            }
        }

        // Micros FCCallLoyaltyCardIssue Earn loyalty
        private static SVCMessage EarnPoints(SVCMessage request)
        {
            // Passes the request Amount to EarnLoyalty. The reply's Amount is the Processed value
            // the service returns, not the request amount, and both balance fields carry the new
            // loyalty points total.
            try
            {
                BrabezoError brabezoError = null;

                SVCMessage responseMsg = null;
                AccountBalances balances = null;

                string rewardsMemberId = request.CardNum(_logger);

                decimal amount = Convert.ToDecimal(request.Amount);

                bool result = theBrabezoService.EarnLoyalty(rewardsMemberId, amount, out balances, out brabezoError);
                if (result == true)
                {
                    // For example, a Processed value of 15 gives "15.00 loyalty reward issued.".
                    responseMsg = request.ConvertToSuccessResponse(String.Format("{0:F2} loyalty reward issued.", balances.Processed));
                    responseMsg.SVAN = request.SVAN;
                    responseMsg.Track2 = request.Track2;
                    responseMsg.Amount = Convert.ToDouble(balances.Processed);
                    responseMsg.AccountBalance = Convert.ToDouble(balances.LoyaltyPoints);
                    responseMsg.LocalBalance = Convert.ToDouble(balances.LoyaltyPoints);
                    GetMicrosItemFromConfig(BrabezoTransactionItemEnum.IssuePoints, out _itemType, out _itemNumber);
                    responseMsg.ItemType = _itemType;
                    responseMsg.ItemNumber = _itemNumber;
                    responseMsg.AuthorizationCode = balances.TransactionId;
                }
                else
                {
                    _logger.ErrorFormat("EarnLoyalty returned FALSE for account# {0} and amount ${1}", rewardsMemberId, amount);

                    responseMsg = request.ConvertToErrorResponse(FailureType.DataCenter, brabezoError.SCode, brabezoError.Message);
                }

                return responseMsg;
            }
            catch (Exception ex)
            {
                return request.ConvertToErrorResponse(FailureType.HostAdapter, "-1", ex.Message);
            }
        }

        // Micros FCCallLoyaltyCardRedemption Redeem loyalty
        private static SVCMessage RedeemPoints(SVCMessage request)
        {
            // Works like EarnPoints but calls RedeemLoyalty and uses the RedeemPoints item. The
            // points deducted come back as Processed and the remaining points as both balances.
            try
            {
                BrabezoError brabezoError = null;

                SVCMessage responseMsg = null;
                AccountBalances balances = null;

                string rewardsMemberId = request.CardNum(_logger);

                decimal amount = Convert.ToDecimal(request.Amount);

                bool result = theBrabezoService.RedeemLoyalty(rewardsMemberId, amount, out balances, out brabezoError);
                if (result == true)
                {
                    responseMsg = request.ConvertToSuccessResponse(String.Format("{0:F2} loyalty rewards successfully redeemed.", balances.Processed));
                    responseMsg.SVAN = request.SVAN;
                    responseMsg.Track2 = request.Track2;
                    responseMsg.Amount = Convert.ToDouble(balances.Processed);
                    responseMsg.AccountBalance = Convert.ToDouble(balances.LoyaltyPoints);
                    responseMsg.LocalBalance = Convert.ToDouble(balances.LoyaltyPoints);
                    GetMicrosItemFromConfig(BrabezoTransactionItemEnum.RedeemPoints, out _itemType, out _itemNumber);
                    responseMsg.ItemType = _itemType;
                    responseMsg.ItemNumber = _itemNumber;
                    responseMsg.AuthorizationCode = balances.TransactionId;
                }
                else
                {
                    _logger.ErrorFormat("RedeemLoyalty returned FALSE for account # {0} and amount {1:F2}", rewardsMemberId, amount);

                    responseMsg = request.ConvertToErrorResponse(FailureType.DataCenter, brabezoError.SCode, brabezoError.Message);
                }

                return responseMsg;
            }
            catch (Exception ex)
            {
                return request.ConvertToErrorResponse(FailureType.HostAdapter, "-1", ex.Message);
            }

        }

	}

}
