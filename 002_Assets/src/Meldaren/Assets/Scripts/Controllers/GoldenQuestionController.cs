/*
 * Passes each golden-question step straight to GoldenQuestionModel: loading the question, config
 * and spin data, then the spin phase, then the question phase. The question phase covers
 * submitting, validating and completing an answer. This class keeps no state and checks no call
 * order itself. Each call lands directly on the model.
 */
using Meldaren.Data;
using Meldaren.Models;
using System;
using UnityEngine;

namespace Meldaren.Controllers
{
    public class GoldenQuestionController : MonoBehaviour
    {
        public GoldenQuestionModel GoldenQuestionModel;

        /// <summary>
        /// Passes the host flag, whether the golden question has already been played, and the
        /// OnSuccess callback to the model unchanged. The model decides when OnSuccess runs.
        /// </summary>
        public void SetGoldenQuestion(GoldenQuestion goldenQuestion, string config, bool isHost, bool isPlayedGoldenQuestion, Action OnSuccess)
        {
            GoldenQuestionModel.SetGoldenQuestion(goldenQuestion, config, isHost, isPlayedGoldenQuestion, OnSuccess);
        }

        public void SetGoldenSpinData(GoldenSpinGameData spinData)
        {
            GoldenQuestionModel.SetGoldenSpinData(spinData);
        }

        public void SetGoldenQuestionData(GoldenQuestionData goldenQuestionData)
        {
            GoldenQuestionModel.SetGoldenQuestionData(goldenQuestionData);
        }

        public void InitGoldenSpin()
        {
            GoldenQuestionModel.InitGoldenSpin();
        }

        public void StartGoldenSpin()
        {
            GoldenQuestionModel.StartGoldenSpin();
        }

        public void CompleteGoldenSpin()
        {
            GoldenQuestionModel.CompleteGoldenSpin();
        }

        public void InitGoldenQuestion()
        {
            GoldenQuestionModel.InitGoldenQuestion();
        }

        public void StartGoldenQuestion()
        {
            GoldenQuestionModel.StartGoldenQuestion();
        }

        public void SubmitAnswer(string givenAnswer)
        {
            GoldenQuestionModel.SubmitAnswer(givenAnswer);
        }

        public void ValidateGoldenQuestion()
        {
            GoldenQuestionModel.ValidateGoldenQuestion();
        }

        public void CompleteGoldenQuestion()
        {
            GoldenQuestionModel.CompleteGoldenQuestion();
        }

        /// <summary>
        /// The image is delivered through OnResult and not returned, so callers must handle the
        /// texture inside the callback.
        /// </summary>
        public void GetQuestionImage(Action<Texture2D> OnResult)
        {
            GoldenQuestionModel.GetQuestionImage(OnResult);
        }

        public void StopQuestionTimer()
        {
            GoldenQuestionModel.StopQuestionTimer();
        }
    }
}
