using System;

namespace Meldaren.Data
{
    // The assistant's verdict: the answer it matched, or "" when none matched.
    [Serializable]
    public class ValidateResponse
    {
        public string ValidatedAnswer;
    }
}
