// Stand-in for the vendor library AkrWinLibCLR and the Brabezo gift-card and loyalty host behind
// it, neither of which can be had. It does the host's work in this process, on accounts and
// transactions kept in memory; nothing is dialled. Only the members that AlteNor calls are here.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace AkrWinLibCLR
{
    public enum ManagementSystemCodes
    {
        Micros_3700_POS
    }

    public enum AKRTransRequestCodes
    {
        AKR_TRANS_REQ_FUNDGIFT,
        AKR_TRANS_REQ_REDEEMGIFT,
        AKR_TRANS_REQ_EARNLOYALTY,
        AKR_TRANS_REQ_REDEEMLOYALTY,
        AKR_TRANS_REQ_CHECKBALANCE,
        AKR_TRANS_REQ_TRANSREVERSAL
    }

    public enum AKRTransResponseCodes
    {
        AKR_RESP_SUCCESS = 0,
        AKR_RESP_NOT_ACTIVE,
        AKR_RESP_INSUFFICIENT_FUNDS,
        AKR_RESP_NUMBER_MISSING,
        AKR_RESP_NOT_VALID_ACCOUNTNUMBER,
        AKR_RESP_BAD_CARD_FOR_PREMISES,
        AKR_RESP_POSSIBLE_DUP_ERROR,
        AKR_RESP_WRONG_PREMISES_ERROR,
        AKR_RESP_BELOW_MINIMUM_ERROR,
        AKR_RESP_NOTREGISTERED_LOYALTYALLOWURESGES_ERROR,
        AKR_RESP_BAD_PIN,
        AKR_RESP_PHONE_NUMBER_NOT_FOUND,
        AKR_RESP_HOST_ERROR,
        AKR_RESP_COMM_ERROR,
        AKR_RESP_NETWORK_ERROR,
        AKR_RESP_GENERIC_ERROR,
        AKR_RESP_INVALID_AUTHCODE,
        AKR_RESP_BAD_TXN_FOR_ACCT,
        AKR_RESP_DUPLICATE_REG_DEVICE_ERROR
    }

    public static class AKRTransInterface
    {
        // Detail codes for AKR_RESP_GENERIC_ERROR, told by GetGenericErrorCode.
        private const int GENERIC_NOT_INITIALIZED = 1;
        private const int GENERIC_BAD_AMOUNT = 2;

        private class Account
        {
            public decimal Gift;
            public decimal Loyalty;
        }

        // What one successful send did, so that a reversal can undo it.
        private class Transaction
        {
            public string AccountNumber;
            public AKRTransRequestCodes Request;
            public decimal Processed;
            public decimal GiftChange;
            public decimal LoyaltyChange;
            public bool Reversed;
        }

        // The host's side
        private static Dictionary<string, Account> _accounts = new Dictionary<string, Account>();
        private static Dictionary<string, Transaction> _transactions = new Dictionary<string, Transaction>();
        private static HashSet<string> _registeredClients = new HashSet<string>();
        private static int _lastTransNo = 0;

        // The library's side: what AKRInitLib was given, the transaction being built and the
        // results of the last send.
        private static bool _initialized = false;
        private static string _hostURL, _hostPort, _clientID;
        private static ManagementSystemCodes _mgmtSystemCode;
        private static string _accountNumber, _amount, _transID;
        private static string _processedAmount, _giftBalance, _loyaltyBalance, _resultTransID;
        private static int _genericErrorCode = 0;

        public static void AKRInitLib(string hostURL, string hostPort, string clientID, ManagementSystemCodes mgmtSystemCode)
        {
            _hostURL = hostURL;
            _hostPort = hostPort;
            _clientID = clientID;
            _mgmtSystemCode = mgmtSystemCode;
            _initialized = true;
        }

        public static AKRTransResponseCodes AKRRegisterClient(string pin)
        {
            if (String.IsNullOrWhiteSpace(pin))
                return AKRTransResponseCodes.AKR_RESP_BAD_PIN;
            if (!_registeredClients.Add(_clientID ?? String.Empty))
                return AKRTransResponseCodes.AKR_RESP_DUPLICATE_REG_DEVICE_ERROR;
            return AKRTransResponseCodes.AKR_RESP_SUCCESS;
        }

        public static void AKRInitTrans()
        {
            _accountNumber = _amount = _transID = null;
            _processedAmount = _giftBalance = _loyaltyBalance = _resultTransID = null;
        }

        public static void AKRTransSetAccountNumber(string accountNumber)
        {
            _accountNumber = accountNumber;
        }

        public static void AKRTransSetAmount(string amount)
        {
            _amount = amount;
        }

        public static void AKRTransSetTransID(string transID)
        {
            _transID = transID;
        }

        public static AKRTransResponseCodes AKRSendTrans(AKRTransRequestCodes request)
        {
            if (!_initialized)
                return GenericError(GENERIC_NOT_INITIALIZED);
            if (String.IsNullOrWhiteSpace(_accountNumber))
                return AKRTransResponseCodes.AKR_RESP_NUMBER_MISSING;

            // Amounts and balances are text with a decimal point, whatever the caller's culture.
            decimal amount = 0;
            if (_amount != null)
            {
                if (!Decimal.TryParse(_amount, NumberStyles.Number, CultureInfo.InvariantCulture, out amount))
                    return GenericError(GENERIC_BAD_AMOUNT);
                if (amount <= 0)
                    return AKRTransResponseCodes.AKR_RESP_BELOW_MINIMUM_ERROR;
            }

            Account account;
            _accounts.TryGetValue(_accountNumber, out account);
            Transaction original = null;
            decimal giftChange = 0, loyaltyChange = 0, processed = amount;

            switch (request)
            {
                case AKRTransRequestCodes.AKR_TRANS_REQ_FUNDGIFT:
                    giftChange = amount;
                    break;
                case AKRTransRequestCodes.AKR_TRANS_REQ_REDEEMGIFT:
                    if (account == null)
                        return AKRTransResponseCodes.AKR_RESP_NOT_VALID_ACCOUNTNUMBER;
                    giftChange = -amount;
                    break;
                case AKRTransRequestCodes.AKR_TRANS_REQ_EARNLOYALTY:
                    // One point for each whole unit of the amount
                    loyaltyChange = processed = Math.Floor(amount);
                    break;
                case AKRTransRequestCodes.AKR_TRANS_REQ_REDEEMLOYALTY:
                    if (account == null)
                        return AKRTransResponseCodes.AKR_RESP_NOTREGISTERED_LOYALTYALLOWURESGES_ERROR;
                    loyaltyChange = -amount;
                    break;
                case AKRTransRequestCodes.AKR_TRANS_REQ_CHECKBALANCE:
                    if (account == null)
                        return AKRTransResponseCodes.AKR_RESP_NOT_VALID_ACCOUNTNUMBER;
                    processed = 0;
                    break;
                case AKRTransRequestCodes.AKR_TRANS_REQ_TRANSREVERSAL:
                    if (_transID == null || !_transactions.TryGetValue(_transID, out original))
                        return AKRTransResponseCodes.AKR_RESP_INVALID_AUTHCODE;
                    if (original.AccountNumber != _accountNumber || original.Reversed
                        || original.Request == AKRTransRequestCodes.AKR_TRANS_REQ_TRANSREVERSAL)
                        return AKRTransResponseCodes.AKR_RESP_BAD_TXN_FOR_ACCT;
                    giftChange = -original.GiftChange;
                    loyaltyChange = -original.LoyaltyChange;
                    processed = original.Processed;
                    break;
            }

            if (account == null)
                _accounts[_accountNumber] = account = new Account();
            if (account.Gift + giftChange < 0 || account.Loyalty + loyaltyChange < 0)
                return AKRTransResponseCodes.AKR_RESP_INSUFFICIENT_FUNDS;

            account.Gift += giftChange;
            account.Loyalty += loyaltyChange;
            if (original != null)
                original.Reversed = true;

            _resultTransID = Convert.ToString(++_lastTransNo);
            _transactions[_resultTransID] = new Transaction { AccountNumber = _accountNumber, Request = request,
                Processed = processed, GiftChange = giftChange, LoyaltyChange = loyaltyChange };
            _processedAmount = processed.ToString(CultureInfo.InvariantCulture);
            _giftBalance = account.Gift.ToString(CultureInfo.InvariantCulture);
            _loyaltyBalance = account.Loyalty.ToString(CultureInfo.InvariantCulture);
            return AKRTransResponseCodes.AKR_RESP_SUCCESS;
        }

        public static string AKRTransGetProcessedAmount()
        {
            return _processedAmount;
        }

        public static string AKRTransGetGiftBalance()
        {
            return _giftBalance;
        }

        public static string AKRTransGetLoyaltyBalance()
        {
            return _loyaltyBalance;
        }

        public static string AKRTransGetTransID()
        {
            return _resultTransID;
        }

        public static int GetGenericErrorCode()
        {
            return _genericErrorCode;
        }

        private static AKRTransResponseCodes GenericError(int code)
        {
            _genericErrorCode = code;
            return AKRTransResponseCodes.AKR_RESP_GENERIC_ERROR;
        }
    }
}
