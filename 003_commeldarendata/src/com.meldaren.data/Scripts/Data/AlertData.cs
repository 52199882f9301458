using System.Collections.Generic;

namespace Meldaren.Data
{
    // What ModalView.ShowAlert shows: a title, a message and one button per term (a tapped button reports its term).
    // Built by hand with I2 terms, or from a failure and its ErrorCodes value: those alerts are shown as they are
    // (callers pass localiseMessage false), the code in brackets after the error text.
    public class AlertData
    {
        public string TitleTerm;
        public string MessageTerm;
        public List<string> ButtonTerms;

        private const string GeneralError = "Something went wrong, please try again.";

        public AlertData()
        {
        }

        // A failed call: its error text (a general one when it brought none) and the code of the call; one OK button.
        public AlertData(string error, int errorCode)
            : this(string.IsNullOrWhiteSpace(error) ? GeneralError : error, errorCode, new List<string> { Constants.TERM_OK })
        {
        }

        // A failure that brings no text (reconnection and the like), with the buttons the caller offers.
        public AlertData(int errorCode, List<string> buttonTerms)
            : this(GeneralError, errorCode, buttonTerms)
        {
        }

        private AlertData(string message, int errorCode, List<string> buttonTerms)
        {
            TitleTerm = Constants.TERM_ERROR;
            MessageTerm = message + "\n(Error code " + errorCode + ")";
            ButtonTerms = buttonTerms;
        }
    }
}
