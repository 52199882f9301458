using System;

namespace Meldaren.Data
{
    // Access to the OpenAI answer-validation assistant (ValidationModel's remote mode). No key is kept in the code:
    // both come from the environment (OPENAI_API_KEY, OPENAI_VALIDATION_ASSISTANT_ID) and are empty when unset.
    public static class OpenAIConfig
    {
        public static readonly string API_KEY = Environment.GetEnvironmentVariable("OPENAI_API_KEY") ?? string.Empty;

        public static readonly string VALIDATION_ASSISTANT_ID =
            Environment.GetEnvironmentVariable("OPENAI_VALIDATION_ASSISTANT_ID") ?? string.Empty;
    }
}
