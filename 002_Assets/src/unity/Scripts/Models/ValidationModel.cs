/*
 * Resolves a spoken or typed quiz answer to one of the current question's four answers or to an
 * assist label the player still holds. ValidateAnswer builds the candidate list from Answers then
 * Assists, and in Hybrid mode tries ValidateAnswerLocally first. It falls back to
 * ValidateAnswerRemotely, which chains coroutines against the OpenAI Assistants API: create a
 * thread, post a message, start a run, poll it with WaitForRun, then read the reply with
 * GetMessages. Results come back only through the callbacks, never as return values, and each HTTP
 * helper attaches the headers from SetRequestHeaders.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine.Networking;
using System.Text;
using System;
using Newtonsoft.Json;
using System.Linq;
using System.Globalization;
using Meldaren.Data;
using Meldaren.Models;
using UnityEngine;
using Utilities;

public class ValidationModel : MonoBehaviour, IModel
{
    /// <summary>
    /// Supplies the current player and question; it must be assigned before ValidateAnswer is
    /// called.
    /// </summary>
    public GameModel GameModel;

    private string BaseAPIUrl = "https://api.openai.com/v1";

    /// <summary>
    /// Local matches text on the device only, Remote always asks the assistant, and Hybrid asks the
    /// assistant only when local matching returns null.
    /// </summary>
    enum ValidationType {Local, Remote, Hybrid}

    private ValidationType AnswerValidation;
    /// <summary>
    /// Always picks Hybrid and reports success at once; OnInitFailed is never invoked.
    /// </summary>
    public void Init(Action<IModel> OnInitCompleted, Action<IModel, string> OnInitFailed)
    {
        AnswerValidation = ValidationType.Hybrid;
        Debug.Log($"[VoiceRecognition] Validation is {AnswerValidation}");
        OnInitCompleted?.Invoke(this);
    }

    private IEnumerator Post(string path, JObject requestData, Action<JObject> onSuccess, Action<string> onError) {
        // PostWwwForm starts with a form-encoded body, but the upload handler is always replaced
        // below, so the body sent is the raw JSON or an empty body.
        using (UnityWebRequest request = UnityWebRequest.PostWwwForm($"{BaseAPIUrl}/{path}", "POST")) {
            if (requestData != null)
            {
                string jsonData = JsonConvert.SerializeObject(requestData);
                byte[] bodyRaw = Encoding.UTF8.GetBytes(jsonData);
                request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            }else {
                request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes("")); 
            }

            request.downloadHandler = new DownloadHandlerBuffer();

            SetRequestHeaders(request);
            // The coroutine resumes here once the request finishes, so the callbacks run later,
            // not during the call that started it.
            yield return request.SendWebRequest(); 

            if (request.result == UnityWebRequest.Result.Success) {
                onSuccess?.Invoke(JsonConvert.DeserializeObject<JObject>(request.downloadHandler.text));
            } else {
                // The error callback receives the response body text, not the transport error, so
                // it may be an empty string when no body came back.
                onError?.Invoke(request.downloadHandler.text);
            }
        }
    }

    /// <summary>
    /// Same response handling as Post, without a request body.
    /// </summary>
    private IEnumerator Get(string path, Action<JObject> onSuccess, Action<string> onError) {
        using (UnityWebRequest request = UnityWebRequest.Get($"{BaseAPIUrl}/{path}")) {
            request.downloadHandler = new DownloadHandlerBuffer();

            SetRequestHeaders(request);

            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success) {
                onSuccess?.Invoke(JsonConvert.DeserializeObject<JObject>(request.downloadHandler.text));
            } else {
                onError?.Invoke(request.downloadHandler.text);
            }
        }
    }

    private IEnumerator Put(string path, JObject requestData, Action<JObject> onSuccess, Action<string> onError) {
        string jsonData = JsonConvert.SerializeObject(requestData);
        byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(jsonData);
        // The "PUT" string passed here is replaced as the body by the serialized requestData.
        using (UnityWebRequest request = UnityWebRequest.Put($"{BaseAPIUrl}/{path}", "PUT")) {
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.downloadHandler = new DownloadHandlerBuffer();

            SetRequestHeaders(request);
            yield return request.SendWebRequest(); 

            if (request.result == UnityWebRequest.Result.Success) {
                onSuccess?.Invoke(JsonConvert.DeserializeObject<JObject>(request.downloadHandler.text));
            } else {
                onError?.Invoke(request.downloadHandler.text);
            }
        }
    }

    private IEnumerator Delete(string path, JObject requestData, Action<JObject> onSuccess, Action<string> onError) {
        string jsonData = JsonConvert.SerializeObject(requestData);
        byte[] bodyRaw = Encoding.UTF8.GetBytes(jsonData);

        // UnityWebRequest.Delete is created without an upload handler, so one is attached to send
        // the JSON body.
        using (UnityWebRequest request = UnityWebRequest.Delete($"{BaseAPIUrl}/{path}")) {
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.downloadHandler = new DownloadHandlerBuffer();

            SetRequestHeaders(request);
            yield return request.SendWebRequest(); 

            if (request.result == UnityWebRequest.Result.Success) {
                onSuccess?.Invoke(JsonConvert.DeserializeObject<JObject>(request.downloadHandler.text));
            } else {
                onError?.Invoke(request.downloadHandler.text);
            }
        }
    }

    /// <summary>
    /// Checks the run status once; anything other than a terminal status starts a new WaitForRun,
    /// so polling repeats until completed, failed, expired or cancelled. The outer coroutine ends
    /// right after yield null, and the outcome arrives only through the callbacks.
    /// </summary>
    private IEnumerator WaitForRun(string threadId, string runId, Action<ValidateResponse> onSuccess, Action<string> onError)
        {
            StartCoroutine(Get($"threads/{threadId}/runs/{runId}", response => {
                if (response["status"].ToObject<string>() == "completed")
                {
                    // A completed run means the assistant's reply is on the thread, so the
                    // messages are fetched next.
                    StartCoroutine(GetMessages(threadId, onSuccess, onError));
                }else if (new[] { "failed", "expired", "cancelled" }.Contains(response["status"].ToObject<string>()))
                {
                    // The three statuses in the check above end the run without a reply, so
                    // polling stops and the status is reported.
                    onError?.Invoke($"[Validation] Run ended with status {response["status"]}");
                }else 
                {
                    StartCoroutine(WaitForRun(threadId, runId, onSuccess, onError));
                }
            }, onError));
            yield return null;
        }

        /// <summary>
        /// Reads the first message's first content block and parses its text as a ValidateResponse
        /// JSON document.
        /// </summary>
        private IEnumerator GetMessages(string threadId, Action<ValidateResponse> onSuccess, Action<string> onError)
        {
            StartCoroutine(Get($"threads/{threadId}/messages", response => {
                string textValue = response["data"].ToObject<JArray>()[0]["content"].ToObject<JArray>()[0]["text"]["value"].ToString();
                ValidateResponse textJson = JsonConvert.DeserializeObject<ValidateResponse>(textValue);
                // An empty ValidatedAnswer is reported as a failure instead of being passed to
                // onSuccess.
                if (textJson.ValidatedAnswer == "") {
                    onError?.Invoke("[VoiceRecognition] Couldn't validate answer");
                    return;
                }
                onSuccess.Invoke(textJson);

            }, onError));
            yield return null;
        }


    /// <summary>
    /// For empty input the error callback gets an empty string; otherwise exactly one of the
    /// callbacks is invoked, possibly later when the remote path is taken.
    /// </summary>
    public void ValidateAnswer(string answer, Action<string> onAnswerValidated, Action<string> onAnswerValidatedError) {
        if (string.IsNullOrEmpty(answer)) {
            onAnswerValidatedError.Invoke("");
            return;
        }
        Debug.Log($"[Validation] Answer is {answer}");
        // Assist labels are appended after the four answers, so indices 0 to 3 stay aligned with
        // answer letters a to d.
        List<string> assists = ValidationModel.Assists(GameModel.GameData.CurrentPlayer);

        List<string> answers = Answers();

        answers.AddRange(assists);

        if (AnswerValidation == ValidationType.Local)
        {
            string validatedAnswer = ValidateAnswerLocally(answer, answers);
            if (validatedAnswer != null)
            {
                Debug.Log("[Validation] Answer validated locally.");
                onAnswerValidated?.Invoke(validatedAnswer);
            }else 
            {
                onAnswerValidatedError.Invoke("");
            }
        }else if (AnswerValidation == ValidationType.Remote)
        {
            ValidateAnswerRemotely(answer, answers, onAnswerValidated, onAnswerValidatedError);
        }else if (AnswerValidation == ValidationType.Hybrid)
        {
            // A non-null local match is returned immediately; the remote service is contacted only
            // when local matching fails.
            string validatedAnswer = ValidateAnswerLocally(answer, answers);
            if (validatedAnswer != null)
            {
                Debug.Log("[Validation] Answer validated locally.");
                onAnswerValidated?.Invoke(validatedAnswer);
            }else 
            {
                ValidateAnswerRemotely(answer, answers, onAnswerValidated, onAnswerValidatedError);
            }
        }
    }

    /// <summary>
    /// Each call creates a new thread, so no conversation state carries over between validations.
    /// </summary>
    private void ValidateAnswerRemotely(string answer, List<string> answers, Action<string> onAnswerValidated, Action<string> onAnswerValidatedError)
    {
        ValidateRequest requestData = new() {
            UserTranscription = answer,
            Answers = answers
        };

        // The thread is created with an empty body; its id in the response is needed by every
        // later step.
        StartCoroutine(Post("threads", null, response => {

            string threadId = response["id"].ToObject<string>();

            JObject messageBody = new();
            messageBody.Add("role", "user");
            // The candidate answers and the transcription are sent as a JSON string inside the
            // message content, for the assistant to parse.
            messageBody.Add("content", JsonConvert.SerializeObject(requestData));
            
            StartCoroutine(Post($"threads/{threadId}/messages", messageBody, response => {
                JObject requestBody = new();
                // The assistant id decides which configured assistant handles the run.
                requestBody.Add("assistant_id", OpenAIConfig.VALIDATION_ASSISTANT_ID);

                StartCoroutine(Post($"threads/{threadId}/runs", requestBody, response => {
                        string runId = response["id"].ToObject<string>();
                        // Any error in the chain, from thread creation to the final reply, ends in
                        // onAnswerValidatedError with the text provided by the failing step.
                        StartCoroutine(WaitForRun(threadId, runId, response => {
                            Debug.Log("[Validation] Answer validated remotely.");
                            onAnswerValidated?.Invoke(response.ValidatedAnswer);
                        }, e => {
                            onAnswerValidatedError?.Invoke(e);
                        }));
                }, e => onAnswerValidatedError?.Invoke(e)));
            }, e => onAnswerValidatedError?.Invoke(e)));
        }, e => onAnswerValidatedError?.Invoke(e)));
    }

    /// <summary>
    /// Tries four rules in order and returns the first hit from answers, or null: the whole input
    /// as a letter a to d, the last space-separated word as a letter, a normalized text match, then
    /// a match against localized translations.
    /// </summary>
    private string ValidateAnswerLocally(string answer, List<string> answers)
    {
        // Example: input "B" lowercases to "b" and returns answers[1], the second question answer.
        string finalAnswer = TextUtils.AlphaOnly(answer.ToLower(CultureInfo.InvariantCulture)).Trim();
        if (finalAnswer == "a")
        {
            return answers[0];
        }
        else if (finalAnswer == "b")
        {
            return answers[1];
        }
        else if (finalAnswer == "c")
        {
            return answers[2];
        }
        else if (finalAnswer == "d")
        {
            return answers[3];
        }

        finalAnswer = answer.ToLower(CultureInfo.InvariantCulture);
        int lastIndexOf = finalAnswer.LastIndexOf(" ");
        if (lastIndexOf >= 0)
        {
            finalAnswer = TextUtils.AlphaOnly(finalAnswer.Substring(lastIndexOf)).Trim();
            if (finalAnswer == "a")
            {
                return answers[0];
            }
            else if (finalAnswer == "b")
            {
                return answers[1];
            }
            else if (finalAnswer == "c")
            {
                return answers[2];
            }
            else if (finalAnswer == "d")
            {
                return answers[3];
            }
        }

        // The comparison uses the same lowercase and normalization on both sides, so case
        // differences do not block a match.
        string input = TextUtils.AlphaNumericOnly(answer.ToLower(CultureInfo.InvariantCulture)).Trim();
            foreach (string str3 in answers)
            {
                string normalizedAnswer = TextUtils.AlphaNumericOnly(str3.ToLower(CultureInfo.InvariantCulture)).Trim();
                if (input == normalizedAnswer)
                {
                    return str3;
                }
                // Containment in either direction counts, but only when both strings are longer
                // than one character, so a lone letter or digit cannot match every answer that
                // contains it.
                if (((normalizedAnswer.Length > 1) && (input.Length > 1)) && (input.Contains(normalizedAnswer) || normalizedAnswer.Contains(input)))
                {
                    return str3;
                }
            }
            foreach (string str4 in answers)
            {
                // Matches answers stored as localization keys: the input must contain the
                // normalized translation of a candidate.
                string translatedValue = I2.Loc.LocalizationManager.GetTranslation(str4, true, 0, true, false, null, null, true);
                if (translatedValue != null && TextUtils.AlphaNumericOnly(answer.ToLower()).Trim().Contains(TextUtils.AlphaNumericOnly(translatedValue.ToLower()).Trim()))
                {
                    return str4;
                }
            }


        // Null tells ValidateAnswer to report an error in Local mode or to go remote in Hybrid
        // mode.
        Debug.Log("[Validation] couldn't validate locally.");
        return null;
    }

    private List<string> Answers()
    {
        List<string> list = new List<string>();
        QuestionData currentQuestion = GameModel.GameData.CurrentQuestion;
        // In debug builds the " (C)" marker is removed from each answer before it becomes a
        // candidate.
        if (Debug.isDebugBuild)
        {
            list.Add(currentQuestion.Answer1.Replace(" (C)", ""));
            list.Add(currentQuestion.Answer2.Replace(" (C)", ""));
            list.Add(currentQuestion.Answer3.Replace(" (C)", ""));
            list.Add(currentQuestion.Answer4.Replace(" (C)", ""));
        }
        else
        {
            list.Add(currentQuestion.Answer1);
            list.Add(currentQuestion.Answer2);
            list.Add(currentQuestion.Answer3);
            list.Add(currentQuestion.Answer4);
        }
        return list;
    }

    /// <summary>
    /// Static because it reads only the given player.
    /// </summary>
    private static List<string> Assists(Player currentPlayer)
    {
        List<string> list = new List<string>();
        foreach (Assist assist in currentPlayer.Assists)
        {
            // Assists with no remaining amount are skipped, so an exhausted assist cannot be
            // chosen by voice.
            if (assist.Amount > 0)
            {
                if (assist.Type == Constants.ASSIST_SKIP)
                {
                    list.Add("SKIP");
                    continue;
                }
                if (assist.Type == Constants.ASSIST_HALFHALF)
                {
                    list.Add("50/50");
                    continue;
                }
                if (assist.Type == Constants.ASSIST_EXTRA_TIME)
                {
                    list.Add("EXTRA_TIME");
                    continue;
                }
                // Unknown assist types are logged and left out of the candidate list.
                Debug.LogWarning("[VoiceRecognition] Unsupported assist " + assist.Type + " for validation");
            }
        }
        return list;
    }

    /// <summary>
    /// Called by every request helper before sending: JSON content type, bearer authorization from
    /// OpenAIConfig, and the assistants v2 beta header.
    /// </summary>
    private void SetRequestHeaders(UnityWebRequest request) {
        request.SetRequestHeader("Content-Type", "application/json");
        request.SetRequestHeader("Authorization", "Bearer " + OpenAIConfig.API_KEY);
        request.SetRequestHeader("OpenAI-Beta", "assistants=v2");
    }
}
