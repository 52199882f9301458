/*
 * Represents one final-round question as a tappable tile that shows a shortened question text and
 * turns to the selected colour when picked. Init marks the tile as answered if the current
 * player's AnsweredFinalRoundQuestions already holds its QuestionMasterID. Answered tiles ignore
 * both taps and Select. An unanswered tap colours the tile and reports the question through
 * OnSelected.
 */
using System;
using Meldaren.Data;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace Meldaren.UI
{
    public class UIFinalRoundCategoryButton : MonoBehaviour, IPointerClickHandler
    {
        public TMP_Text Answer;
        public Image Background;
        public Color DefaultColor;
        public Color SelectedColor;
        public Action<QuestionData> OnSelected;
        public TMP_Text Question;
        
        /// <summary>
        /// Questions longer than this are cut and get an ellipsis: a 20-character question shows
        /// its first 15 characters followed by three dots.
        /// </summary>
        private const int VISIBLE_QUESTION_LENGTH = 15;
        
        private QuestionData questionData;
        private bool isAnswered;

        /// <summary>
        /// Reads from questionData, so it is only valid after Init.
        /// </summary>
        public int Id => questionData.QuestionMasterID;

        public void Init(GameData gameData, QuestionData questionData)
        {
            this.questionData = questionData;

            isAnswered = gameData.CurrentPlayer.AnsweredFinalRoundQuestions.Exists(x => 
                x.QuestionMasterID == this.questionData.QuestionMasterID);

            if (isAnswered)
            {
                Background.color = SelectedColor;
            }
            else
            {
                Background.color = DefaultColor;
            }

            if (this.questionData.Question.Length > VISIBLE_QUESTION_LENGTH)
            {
                Question.text = $"{this.questionData.Question.Substring(0, VISIBLE_QUESTION_LENGTH)}...";
            }
            else
            {
                Question.text = this.questionData.Question;
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            Debug.Log($"Correct answer is {questionData.CorrectAnswer}");
            
            if(isAnswered)
                return;
            
            Background.color = SelectedColor;
            OnSelected?.Invoke(questionData);
        }

        /// <summary>
        /// Colours the tile without raising OnSelected, for a selection made from code.
        /// </summary>
        public void Select()
        {
            if(isAnswered)
                return;
            
            Background.color = SelectedColor;
        }
    }
}
