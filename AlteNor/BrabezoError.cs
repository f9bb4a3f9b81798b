using System;

namespace AlteNor
{
    public class BrabezoError
    {
        private int _errorCode = 0;
        public int Code
        {
            get { return _errorCode; }
            set { _errorCode = value; }
        }
        public string SCode
        {
            // Decimal text of Code, rebuilt on every read.
            get { return Convert.ToString(Code); }
        }
        private string _errorMessage = "";
        public string Message
        {
            get { return _errorMessage; }
            set { _errorMessage = value; }
        }
        /// <summary>
        /// A new instance with no arguments reports success, so a failure has to be set through
        /// Code and Message or through the other constructors.
        /// </summary>
        public BrabezoError()
        {
            Code = Convert.ToInt32(AkrWinLibCLR.AKRTransResponseCodes.AKR_RESP_SUCCESS);
            Message = "Success!";
        }
        public BrabezoError(int code, string message)
        {
            Code = code;
            Message = message;
        }
        public BrabezoError(AkrWinLibCLR.AKRTransResponseCodes code,
            string message)
        {
            Code = Convert.ToInt32(code);
            Message = message;
        }
    }
}
