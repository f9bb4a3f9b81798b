/*
 * Keeps transaction ids as small text files, each named by a key, in a Transactions folder under
 * the process's current directory. PutTransactionId creates the folder if needed, overwrites any
 * file with that key, and returns false after logging on failure. GetTransactionId returns the
 * stored text, or an empty string after logging when the file cannot be read.
 */
namespace SVCHostAdapter
{
    using System;
    using System.IO;
    using log4net; 

    public static class TransactionStore
    {
        public static bool PutTransactionId(string transactionIdFileKey, string transactionId, ILog logger)
        {
            // The folder path is built from the current directory at call time, so it follows any
            // change of working directory.
            string transactionDir = String.Format("{0}\\Transactions", Directory.GetCurrentDirectory());

            try
            {
                if (!Directory.Exists(transactionDir))
                {
                    // Try to create the directory.
                    Directory.CreateDirectory(transactionDir); 
                }

                File.WriteAllText(transactionDir + "\\" + transactionIdFileKey, transactionId);
            }
            catch (Exception ex)
            {
                logger.ErrorFormat("PutTransactionId: {0}. Dir: {1} File: {2}", ex.Message, transactionDir, transactionId);
                return false;
            }

            return true;
        }

        public static string GetTransactionId(string transactionIdFileKey, ILog logger)
        {
            string transactionDir = String.Format("{0}\\Transactions", Directory.GetCurrentDirectory());

            string transactionId = "";
            try
            {
                transactionId = File.ReadAllText(transactionDir + "\\" + transactionIdFileKey); 
            }
            catch (Exception ex)
            {
                logger.ErrorFormat("GetTransactionId: {0}. Dir: {1} File: {2}", ex.Message, transactionDir, transactionIdFileKey);
            }
            return transactionId;
        }
    }
}
