/*
 * Maps a quiz question from JSON: its text, four answer strings, hint, correct answer, media URLs,
 * timing, priority and optional ring data. It also holds the player's selected answer and the
 * assists used. FileType decides the media kind, and GetMediaPath picks the matching URL. Each new
 * instance starts its Assists map with three assist keys set to false. The loaded Image texture is
 * left out of JSON.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
namespace Meldaren.Data
{
    [Serializable]
    public class QuestionData
    {
        [JsonProperty("category_id")]
        public int CategoryID;
        
        [JsonProperty("age_id")]
        public string AgeID;
        
        [JsonProperty("time_Allowed")]
        public int TimeAllowed;

        [JsonProperty("question")]
        public string Question;

        [JsonProperty("answer1")]
        public string Answer1;
        
        [JsonProperty("answer2")]
        public string Answer2;

        [JsonProperty("answer3")]
        public string Answer3;

        [JsonProperty("answer4")]
        public string Answer4;
        
        [JsonProperty("hint")]
        public string Hint;
        
        [JsonProperty("correct_Answer")]
        public string CorrectAnswer;
        
        [JsonProperty("image_URL")]
        public string ImageURL;

        [JsonProperty("video_URL")] 
        public string VideoURL;

        [JsonProperty("sound_URL")]
        public string SoundURL;

        [JsonProperty("questionMasterId")]
        public int QuestionMasterID;

        [JsonProperty("ascendingPriority")]
        public int Importance;

        [JsonProperty("ringJson")]
        public RingQuestionData RingData;
        
        [JsonProperty("ringType")]
        public int RingType;
        
        [JsonProperty("created")]
        public DateTime CreatedDate;

        [JsonProperty("selectedAnswer")]
        public string SelectedAnswer;

        [JsonProperty("assists")]
        public Dictionary<string, bool> Assists;

        [JsonProperty("removeFiftyAssistAnswers")]
        public List<string> RemoveFiftyAssistAnswers;
        
        [JsonProperty("newPriority")]
        public int HigherPriority;

        [JsonProperty("fileType")]
        public int FileType;

        [JsonIgnore]
        public Texture2D Image;
        
        /// <summary>
        /// Not marked JsonIgnore, so it is written and read under its own name along with the
        /// mapped fields.
        /// </summary>
        public bool IsLastUnansweredQuestion;
        
        /// <summary>
        /// Codes compared with FileType: 0 text, 1 image, 2 sound, 3 video, 4 zoom.
        /// </summary>
        [JsonIgnore]
        private static readonly int FileTypeText = 0;
        
        [JsonIgnore]
        private static readonly int FileTypeImage = 1;
        
        [JsonIgnore]
        private static readonly int FileTypeSound = 2;
        
        [JsonIgnore]
        private static readonly int FileTypeVideo = 3;
        
        [JsonIgnore]
        private static readonly int FileTypeZoom = 4;
        
        public bool IsAgeSuitable(AgeLevel.Age age)
        {
            // A null or empty AgeID matches no age.
            if(string.IsNullOrEmpty(AgeID)) {
                return false;
            }

            // A substring test on the enum's number, not a list lookup: AgeID "1,3" matches ages 1
            // and 3, and "13" also matches 1 and 3.
            return AgeID.Contains(((int)age).ToString());
        }

        [JsonIgnore]
        public bool IsRingQuestion { get { return this.RingData != null; } }
    
        public bool IsTextType() { return this.FileType == FileTypeText; }

        public bool IsImageType() { return this.FileType == FileTypeImage; }

        public bool IsSoundType() { return this.FileType == FileTypeSound; }

        public bool IsVideoType() { return this.FileType == FileTypeVideo; }
        public bool IsZoomType() { return this.FileType == FileTypeZoom; }

        /// <summary>
        /// Text, zoom and any unlisted code return the fixed string "unknown-path" rather than
        /// null, so callers must compare against that string.
        /// </summary>
        public string GetMediaPath()
        {
            if (IsImageType())
            {
                return ImageURL;
            }

            if (IsSoundType())
            {
                return SoundURL;
            }

            if (IsVideoType())
            {
                return VideoURL;
            }
            
            return "unknown-path";
        }

        /// <summary>
        /// The ring question payload: a type name, its own question text, the option strings and
        /// the answer as a list of integers.
        /// </summary>
        public class RingQuestionData
        {
            [JsonProperty("type")]
            public string RingType;
            
            [JsonProperty("question")]
            public string Question;

            [JsonProperty("options")]
            public List<string> Options;

            [JsonProperty("answer")]
            public List<int> Answer;
        }
        
        /// <summary>
        /// Json.NET calls this constructor before filling fields, so a payload without assists
        /// keeps these three false entries.
        /// </summary>
        public QuestionData()
        {
            Assists = new Dictionary<string, bool> {
            	{ Constants.ASSIST_EXTRA_TIME, false }, 
            	{ Constants.ASSIST_SKIP, false }, 
            	{ Constants.ASSIST_HALFHALF, false } };
        }
    }
}
