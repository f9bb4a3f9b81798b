/*
 * Wraps the static AKRTransInterface calls in one method per operation, each returning a bool with
 * out parameters for balances and an error. The constructor initialises the library from the
 * server parameters, and RegisterClient registers with the client PIN. Every transaction method
 * follows the same order: AKRInitTrans, then setters for the account number and either an amount
 * or a transaction id, then AKRSendTrans with a request code, then, on success, getters for the
 * processed amount, balances and transaction id. No handle is passed between these calls, so each
 * request depends on the library holding the values set since AKRInitTrans until AKRSendTrans
 * reads them. Non-success codes are turned into messages by LogError, and exceptions become errors
 * with code -1.
 */
using System;
using System.Globalization;
using AkrWinLibCLR;
using log4net;

namespace AlteNor
{
    public class BrabezoService
    {
        /// <summary>
        /// Supplies HostURL, HostPort, ClientID and MgmtSystemCode to AKRInitLib and ClientPIN to
        /// registration. It is read only after construction.
        /// </summary>
        private BrabezoServerParameters _serverParameters;
        private ILog _logger;

        /// <summary>
        /// Both arguments are dereferenced straight away by the log call and AKRInitLib, so each
        /// must be non-null when the service is built.
        /// </summary>
        public BrabezoService(BrabezoServerParameters serverParams, ILog logger)
        {
            this._serverParameters = serverParams;
            this._logger = logger;

            // AKRInitLib runs once per service instance and is not inside a try, so a failure here
            // escapes the constructor instead of becoming a BrabezoError.
            this._logger.DebugFormat("AKRTransInterface.AKRInitLib({0}, {1}, {2}, {3})...", this._serverParameters.HostURL, this._serverParameters.HostPort, this._serverParameters.ClientID, this._serverParameters.MgmtSystemCode);
            AKRTransInterface.AKRInitLib(this._serverParameters.HostURL, this._serverParameters.HostPort, this._serverParameters.ClientID, this._serverParameters.MgmtSystemCode);
        }

        /// <summary>
        /// Registers this client with the host using ClientPIN. AKR_RESP_SUCCESS returns true. Any
        /// other code goes through LogError and returns false, and a thrown exception is logged and
        /// also returns false.
        /// </summary>
        public bool RegisterClient(out BrabezoError error)
        {
            try
            {
                this._logger.Debug("Calling AKRTransInterface.AKRRegisterClinet(...)...");
                AKRTransResponseCodes resp = AKRTransInterface.AKRRegisterClient(this._serverParameters.ClientPIN);
                if (resp != AKRTransResponseCodes.AKR_RESP_SUCCESS)
                {
                    _logger.Debug("Call to AKRRegisterClient FAILED!");
                    error = LogError(resp);
                    return false;
                }
                else
                {
                    // Success is signalled by the return value. A default BrabezoError is assigned
                    // so the out parameter is set on every path.
                    error = new BrabezoError();
                    return true;
                }
            }
            catch (Exception ex)
            {
                _logger.ErrorFormat("RegisterClient: {0}", ex.Message);
                // The value -1 is passed in place of a library response code, and the exception
                // message becomes the error text.
                error = new BrabezoError(-1, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Starts a transaction in the library and logs and swallows any exception, so the caller
        /// cannot tell whether it worked. Each transaction method below calls AKRInitTrans itself,
        /// so none of them needs this first.
        /// </summary>
        public void InitTransaction() {
            try
            {
                AKRTransInterface.AKRInitTrans();
            }
            catch (Exception ex)
            {
                _logger.ErrorFormat("InitTransaction: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Loads funds onto a gift card. On any failure, balances stays the zeroed default and
        /// error carries the reason; on success, error is a default BrabezoError.
        /// </summary>
        public bool FundGiftCard(string acctNo, decimal amount, out AccountBalances balances, out BrabezoError error)
        {
            //initialize return variables
            balances = new AccountBalances();

            try
            {
                // Starting a fresh transaction comes before the setters, and the setters come
                // before AKRSendTrans, because the send uses whatever has been set on the library
                // since this call.
                AKRTransInterface.AKRInitTrans();

                AKRTransInterface.AKRTransSetAccountNumber(acctNo);

                // The amount goes in the invariant culture, so the decimal separator is always a
                // point whatever the machine's regional settings.
                AKRTransInterface.AKRTransSetAmount(amount.ToString(CultureInfo.InvariantCulture));

                // The request code chooses the operation. The other transaction methods repeat
                // this sequence and differ mainly in this code and in which setters run before it.
                AKRTransResponseCodes resp = AKRTransInterface.AKRSendTrans(AKRTransRequestCodes.AKR_TRANS_REQ_FUNDGIFT);

                // Any response other than success returns false with balances left at zero,
                // including codes that LogError does not list.
                if (resp != AKRTransResponseCodes.AKR_RESP_SUCCESS)
                {
                    this._logger.Debug("ERROR: AKR_TRANS_REQ_FUNDGIFT Failed");
                    error = LogError(resp);
                    return false;
                }
                else
                {
                    //retrieve transaction details
                    string processedAmt = AKRTransInterface.AKRTransGetProcessedAmount();
                    // The raw strings are logged before any parsing, so a value that later fails
                    // to parse still appears in the debug log. Amounts carry a dollar prefix and
                    // the loyalty balance does not.
                    this._logger.Debug("Processed amount = $" + processedAmt);

                    string giftBalance = AKRTransInterface.AKRTransGetGiftBalance();
                    this._logger.Debug("Gift card balance = $" + giftBalance);

                    string loyaltyBalance = AKRTransInterface.AKRTransGetLoyaltyBalance();
                    this._logger.Debug("Loyalty balance = " + loyaltyBalance);

                    string transactionId = AKRTransInterface.AKRTransGetTransID();
                    this._logger.Debug("Transaction Id = " + transactionId);

                    // Parsing happens here under the invariant culture. A non-numeric string from
                    // the library throws FormatException, which the catch below turns into a false
                    // return with balances still zeroed, even though the host reported success.
                    balances = new AccountBalances(processedAmt, giftBalance, loyaltyBalance, transactionId);

                    error = new BrabezoError();

                    return true;
                }
            }
            catch (Exception ex)
            {
                // This catches exceptions from any library call and from the parse above. They are
                // logged at error level and returned with code -1 and the exception message.
                _logger.ErrorFormat("FundGiftCard: {0}", ex.Message);
                error = new BrabezoError(-1, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Redeems an amount from a gift card. It runs the same init, set, send and read sequence
        /// as FundGiftCard but with AKR_TRANS_REQ_REDEEMGIFT, and has the same out-parameter
        /// behaviour on success, failure and exceptions.
        /// </summary>
        public bool GiftCardRedemption(string acctNo, decimal amount, out AccountBalances balances, out BrabezoError error)
        {
            //initialize return variables
            balances = new AccountBalances();

            try
            {
                AKRTransInterface.AKRInitTrans();

                AKRTransInterface.AKRTransSetAccountNumber(acctNo);

                // Decimal formatting keeps the scale, so 1234.50M is sent as "1234.50" and 5M as
                // "5".
                AKRTransInterface.AKRTransSetAmount(amount.ToString(CultureInfo.InvariantCulture));

                AKRTransResponseCodes resp = AKRTransInterface.AKRSendTrans(AKRTransRequestCodes.AKR_TRANS_REQ_REDEEMGIFT);

                // A redemption the host rejects, for example for insufficient funds or a card that
                // is not active, comes back here as a response code and goes through LogError
                // rather than throwing.
                if (resp != AKRTransResponseCodes.AKR_RESP_SUCCESS)
                {
                    this._logger.Debug("ERROR: AKR_TRANS_REQ_REDEEMGIFT Failed");
                    error = LogError(resp);
                    return false;
                }
                else
                {
                    //retrieve transaction details
                    string processedAmt = AKRTransInterface.AKRTransGetProcessedAmount();
                    this._logger.Debug("Processed amount = $" + processedAmt);

                    string giftBalance = AKRTransInterface.AKRTransGetGiftBalance();
                    this._logger.Debug("Gift card balance = $" + giftBalance);

                    string loyaltyBalance = AKRTransInterface.AKRTransGetLoyaltyBalance();
                    this._logger.Debug("Loyalty balance = " + loyaltyBalance);

                    string transactionId = AKRTransInterface.AKRTransGetTransID();
                    this._logger.Debug("Transaction Id = " + transactionId);

                    balances = new AccountBalances(processedAmt, giftBalance, loyaltyBalance, transactionId);

                    error = new BrabezoError();

                    return true;
                }
            }
            catch (Exception ex)
            {
                _logger.ErrorFormat("GiftCardRedemption: {0}", ex.Message);
                error = new BrabezoError(-1, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Reverses an earlier transaction by id instead of by amount, so no amount is set.
        /// Otherwise it follows the same sequence and result handling as the other transaction
        /// methods.
        /// </summary>
        public bool TransactionReversal(string acctNo, string transactionId, out AccountBalances balances, out BrabezoError error)
        {
            //initialize return variables
            balances = new AccountBalances();
            try
            {
                AKRTransInterface.AKRInitTrans();

                AKRTransInterface.AKRTransSetAccountNumber(acctNo);

                // This takes the place of the amount setter used by the other requests and sends
                // the given id unchanged.
                AKRTransInterface.AKRTransSetTransID(transactionId);

                AKRTransResponseCodes resp = AKRTransInterface.AKRSendTrans(AKRTransRequestCodes.AKR_TRANS_REQ_TRANSREVERSAL);

                if (resp != AKRTransResponseCodes.AKR_RESP_SUCCESS)
                {
                    this._logger.Debug("ERROR: AKR_TRANS_REQ_TRANSREVERSAL Failed");
                    error = LogError(resp);
                    return false;
                }
                else
                {
                    //retrieve transaction details
                    string processedAmt = AKRTransInterface.AKRTransGetProcessedAmount();
                    this._logger.Debug("Processed amount = $" + processedAmt);

                    string giftBalance = AKRTransInterface.AKRTransGetGiftBalance();
                    this._logger.Debug("Gift card balance = $" + giftBalance);

                    string loyaltyBalance = AKRTransInterface.AKRTransGetLoyaltyBalance();
                    this._logger.Debug("Loyalty balance = " + loyaltyBalance);

                    // The id stored in the returned balances is the one read back from the library
                    // after the send, not the transactionId argument.
                    string transid = AKRTransInterface.AKRTransGetTransID();
                    this._logger.Debug("Transaction Id = " + transid);

                    balances = new AccountBalances(processedAmt, giftBalance, loyaltyBalance, transid);

                    error = new BrabezoError();

                    return true;
                }
            }
            catch (Exception ex)
            {
                _logger.ErrorFormat("TransactionReversal: {0}", ex.Message);
                error = new BrabezoError(-1, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Adds loyalty for the given amount with AKR_TRANS_REQ_EARNLOYALTY. The amount goes in as
        /// an invariant-culture decimal string, and the loyalty balance comes back as a string
        /// parsed into LoyaltyPoints.
        /// </summary>
        public bool EarnLoyalty(string acctNo, decimal amount, out AccountBalances balances, out BrabezoError error)
        {
            //initialize return variables
            balances = new AccountBalances();

            try
            {
                AKRTransInterface.AKRInitTrans();

                AKRTransInterface.AKRTransSetAccountNumber(acctNo);

                AKRTransInterface.AKRTransSetAmount(amount.ToString(CultureInfo.InvariantCulture));

                // Only the request code differs from the gift card methods. The same four getters
                // run on success, so GiftCard and Processed are filled from whatever the library
                // returns for this request.
                AKRTransResponseCodes resp = AKRTransInterface.AKRSendTrans(AKRTransRequestCodes.AKR_TRANS_REQ_EARNLOYALTY);

                if (resp != AKRTransResponseCodes.AKR_RESP_SUCCESS)
                {
                    this._logger.Debug("ERROR: AKR_TRANS_REQ_EARNLOYALTY Failed");
                    error = LogError(resp);
                    return false;
                }
                else
                {
                    //retrieve transaction details
                    string processedAmt = AKRTransInterface.AKRTransGetProcessedAmount();
                    this._logger.Debug("Processed amount = $" + processedAmt);

                    string giftBalance = AKRTransInterface.AKRTransGetGiftBalance();
                    this._logger.Debug("Gift card balance = $" + giftBalance);

                    string loyaltyBalance = AKRTransInterface.AKRTransGetLoyaltyBalance();
                    this._logger.Debug("Loyalty balance = " + loyaltyBalance);

                    string transactionId = AKRTransInterface.AKRTransGetTransID();
                    this._logger.Debug("Transaction Id = " + transactionId);

                    balances = new AccountBalances(processedAmt, giftBalance, loyaltyBalance, transactionId);

                    error = new BrabezoError();

                    return true;
                }
            }
            catch (Exception ex)
            {
                _logger.ErrorFormat("EarnLoyalty: {0}", ex.Message);
                error = new BrabezoError(-1, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Redeems loyalty for the given amount with AKR_TRANS_REQ_REDEEMLOYALTY, following the
        /// same sequence and returning the same shapes as EarnLoyalty.
        /// </summary>
        public bool RedeemLoyalty(string acctNo, decimal amount, out AccountBalances balances, out BrabezoError error)
        {
            //initialize return variables
            balances = new AccountBalances();

            try
            {
                AKRTransInterface.AKRInitTrans();

                AKRTransInterface.AKRTransSetAccountNumber(acctNo);

                AKRTransInterface.AKRTransSetAmount(amount.ToString(CultureInfo.InvariantCulture));

                AKRTransResponseCodes resp = AKRTransInterface.AKRSendTrans(AKRTransRequestCodes.AKR_TRANS_REQ_REDEEMLOYALTY);

                if (resp != AKRTransResponseCodes.AKR_RESP_SUCCESS)
                {
                    this._logger.Debug("ERROR: AKR_TRANS_REQ_REDEEMLOYALTY Failed");
                    // Rejections specific to loyalty, such as redemption on an unregistered
                    // loyalty card, arrive as response codes and get their text from LogError.
                    error = LogError(resp);
                    return false;
                }
                else
                {
                    //retrieve transaction details
                    string processedAmt = AKRTransInterface.AKRTransGetProcessedAmount();
                    this._logger.Debug("Processed amount = $" + processedAmt);

                    string giftBalance = AKRTransInterface.AKRTransGetGiftBalance();
                    this._logger.Debug("Gift card balance = $" + giftBalance);

                    string loyaltyBalance = AKRTransInterface.AKRTransGetLoyaltyBalance();
                    this._logger.Debug("Loyalty balance = " + loyaltyBalance);

                    string transactionId = AKRTransInterface.AKRTransGetTransID();
                    this._logger.Debug("Transaction Id = " + transactionId);

                    balances = new AccountBalances(processedAmt, giftBalance, loyaltyBalance, transactionId);

                    error = new BrabezoError();

                    return true;
                }
            }
            catch (Exception ex)
            {
                _logger.ErrorFormat("RedeemLoyalty: {0}", ex.Message);
                error = new BrabezoError(-1, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Queries balances with only an account number set, so no amount or transaction id goes to
        /// the library. On success it still reads all four values, including a processed amount and
        /// a transaction id.
        /// </summary>
        public bool CheckBalance(string acctNo, out AccountBalances balances, out BrabezoError error)
        {
            //initialize return variables
            balances = new AccountBalances();

            try
            {
                AKRTransInterface.AKRInitTrans();

                AKRTransInterface.AKRTransSetAccountNumber(acctNo);

                AKRTransResponseCodes resp = AKRTransInterface.AKRSendTrans(AKRTransRequestCodes.AKR_TRANS_REQ_CHECKBALANCE);

                if (resp != AKRTransResponseCodes.AKR_RESP_SUCCESS)
                {
                    this._logger.Debug("ERROR: AKR_TRANS_REQ_CHECKBALANCE Failed");
                    error = LogError(resp);
                    return false;
                }
                else
                {
                    //retrieve transaction details
                    string processedAmt = AKRTransInterface.AKRTransGetProcessedAmount();
                    this._logger.Debug("Processed amount = $" + processedAmt);

                    string giftBalance = AKRTransInterface.AKRTransGetGiftBalance();
                    this._logger.Debug("Gift card balance = $" + giftBalance);

                    string loyaltyBalance = AKRTransInterface.AKRTransGetLoyaltyBalance();
                    this._logger.Debug("Loyalty balance = " + loyaltyBalance);

                    string transactionId = AKRTransInterface.AKRTransGetTransID();
                    this._logger.Debug("Transaction Id = " + transactionId);

                    // A blank processed amount from the library leaves Processed at zero, because
                    // the AccountBalances constructor skips blank strings rather than parsing
                    // them.
                    balances = new AccountBalances(processedAmt, giftBalance, loyaltyBalance, transactionId);

                    error = new BrabezoError();

                    return true;
                }
            }
            catch (Exception ex)
            {
                _logger.ErrorFormat("CheckBalance: {0}", ex.Message);
                error = new BrabezoError(-1, ex.Message);
                return false;
            }
        }


        //private methods
        private BrabezoError LogError(AKRTransResponseCodes ErrorCode)
        {
            // Turns a response code into a BrabezoError that holds the same code and a readable
            // message, logging most codes at error level with their enum name on the way.
            string msg = string.Empty;

            switch (ErrorCode)
            {
                // The methods in this class call LogError only after a non-success response, so
                // this case is not reached from them.
                case AKRTransResponseCodes.AKR_RESP_SUCCESS:
                    msg = "Success!";
                    break;
                case AKRTransResponseCodes.AKR_RESP_NOT_ACTIVE:
                    this._logger.ErrorFormat("ERROR: Failed with error : {0}", Enum.GetName(typeof(AKRTransResponseCodes), ErrorCode));
                    msg = "Card is not active!";
                    break;
                case AKRTransResponseCodes.AKR_RESP_INSUFFICIENT_FUNDS:
                    this._logger.ErrorFormat("ERROR: Failed with error : {0}", Enum.GetName(typeof(AKRTransResponseCodes), ErrorCode));
                    msg = "Card does not have sufficient funds!";
                    break;
                case AKRTransResponseCodes.AKR_RESP_NUMBER_MISSING:
                    this._logger.ErrorFormat("ERROR: Failed with error : {0}", Enum.GetName(typeof(AKRTransResponseCodes), ErrorCode));
                    msg = "Card number is missing!";
                    break;
                case AKRTransResponseCodes.AKR_RESP_NOT_VALID_ACCOUNTNUMBER:
                    this._logger.ErrorFormat("ERROR: Failed with error : {0}", Enum.GetName(typeof(AKRTransResponseCodes), ErrorCode));
                    msg = "Account number is not valid!";
                    break;
                case AKRTransResponseCodes.AKR_RESP_BAD_CARD_FOR_PREMISES:
                    this._logger.ErrorFormat("ERROR: Failed with error : {0}", Enum.GetName(typeof(AKRTransResponseCodes), ErrorCode));
                    msg = "Bad card for location!";
                    break;
                // The message tells the user to retry rather than reporting a hard failure.
                case AKRTransResponseCodes.AKR_RESP_POSSIBLE_DUP_ERROR:
                    this._logger.ErrorFormat("ERROR: Failed with error : {0}", Enum.GetName(typeof(AKRTransResponseCodes), ErrorCode));
                    msg = "Possible Duplicate Transaction Detected. Please retry to confirm.";
                    break;
                case AKRTransResponseCodes.AKR_RESP_WRONG_PREMISES_ERROR:
                    this._logger.ErrorFormat("ERROR: Failed with error : {0}", Enum.GetName(typeof(AKRTransResponseCodes), ErrorCode));
                    msg = "Card is not valid for location!";
                    break;
                case AKRTransResponseCodes.AKR_RESP_BELOW_MINIMUM_ERROR:
                    this._logger.ErrorFormat("ERROR: Failed with error : {0}", Enum.GetName(typeof(AKRTransResponseCodes), ErrorCode));
                    msg = "Amount entered is below minimum threshhold!";
                    break;
                case AKRTransResponseCodes.AKR_RESP_NOTREGISTERED_LOYALTYALLOWURESGES_ERROR:
                    this._logger.ErrorFormat("ERROR: Failed with error : {0}", Enum.GetName(typeof(AKRTransResponseCodes), ErrorCode));
                    msg = "Redemption for unregistered Loyalty Card is not allowed.";
                    break;
                // The PIN checked here is the registration PIN, so this code is the one
                // RegisterClient can get back for a wrong ClientPIN.
                case AKRTransResponseCodes.AKR_RESP_BAD_PIN:
                    this._logger.ErrorFormat("ERROR: Failed with error : {0}", Enum.GetName(typeof(AKRTransResponseCodes), ErrorCode));
                    msg = "Invalid registration PIN!";
                    break;
                case AKRTransResponseCodes.AKR_RESP_PHONE_NUMBER_NOT_FOUND:
                    this._logger.ErrorFormat("ERROR: Failed with error : {0}", Enum.GetName(typeof(AKRTransResponseCodes), ErrorCode));
                    msg = "Failed due to unknown phone number!";
                    break;
                case AKRTransResponseCodes.AKR_RESP_HOST_ERROR:
                    this._logger.ErrorFormat("ERROR: Failed with error : {0}", Enum.GetName(typeof(AKRTransResponseCodes), ErrorCode));
                    msg = "Failed due to error on the Brabezo host!";
                    break;
                case AKRTransResponseCodes.AKR_RESP_COMM_ERROR:
                    this._logger.ErrorFormat("ERROR: Failed with error : {0}", Enum.GetName(typeof(AKRTransResponseCodes), ErrorCode));
                    msg = "Failed due to communication error!";
                    break;
                case AKRTransResponseCodes.AKR_RESP_NETWORK_ERROR:
                    this._logger.ErrorFormat("ERROR: Failed with error : {0}", Enum.GetName(typeof(AKRTransResponseCodes), ErrorCode));
                    msg = "Failed due to network error!";
                    break;
                case AKRTransResponseCodes.AKR_RESP_GENERIC_ERROR:
                    // The detail code is read from the library separately for the log and for the
                    // message, and this case logs at debug level rather than error level.
                    this._logger.Debug("ERROR: Failed with a generic error [" + AKRTransInterface.GetGenericErrorCode() + "].");
                    // If the library reported 42, the message would read "Failed with a internal
                    // error [42]."
                    msg = "Failed with a internal error [" + AKRTransInterface.GetGenericErrorCode() + "].";
                    break;
                case AKRTransResponseCodes.AKR_RESP_INVALID_AUTHCODE:
                    this._logger.ErrorFormat("ERROR: Failed with error : {0}", Enum.GetName(typeof(AKRTransResponseCodes), ErrorCode));
                    msg = "Invalid Authorization Code.";
                    break;
                case AKRTransResponseCodes.AKR_RESP_BAD_TXN_FOR_ACCT:
                    this._logger.ErrorFormat("ERROR: Failed with error : {0}", Enum.GetName(typeof(AKRTransResponseCodes), ErrorCode));
                    msg = "Invalid Transaction for Card.";
                    break;
                case AKRTransResponseCodes.AKR_RESP_DUPLICATE_REG_DEVICE_ERROR:
                    this._logger.ErrorFormat("ERROR: Failed with error : {0}", Enum.GetName(typeof(AKRTransResponseCodes), ErrorCode));
                    msg = "Terminal already registered.";
                    break;
                // Codes not listed above land here. They are logged at debug level without their
                // name, but the code itself is still kept in the returned error.
                default:
                    this._logger.Debug("ERROR: Failed with a unknown error!");
                    msg = "Failed with an unknown error!";
                    break;
            }

            // The original response code is returned alongside the text, so callers can branch on
            // the code instead of parsing the message.
            return new BrabezoError(ErrorCode, msg);
        }


    }
}
