using System;
using System.Collections.Generic;

namespace Meldaren.Data
{
    // What ValidationModel asks the answer-validation assistant: the words the player said and the answers that count.
    [Serializable]
    public class ValidateRequest
    {
        public string UserTranscription;
        public List<string> Answers;
    }
}
