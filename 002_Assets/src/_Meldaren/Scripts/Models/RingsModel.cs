/*
 * Picks and starts a ring bonus question of one of six kinds, then wires that kind's model to
 * GameModel and to analytics. ChooseRings first serves any kind forced by a debug flag; otherwise
 * it builds a RingSelector from the configured probabilities, filters out kinds GameModel cannot
 * supply, and draws one. Each kind's starter asks GameModel.ChooseRingQuestion for a question. On
 * success it configures the kind's model; on failure it asks the selector for another kind and
 * re-enters SelectRing, and a null pick falls back to a normal question. SetRingData applies
 * synced state for whichever view the host is showing, and GetRingAnswerState reads it.
 */
using Newtonsoft.Json;
using Meldaren.Data;
using Meldaren.Mechanic.Exceptions;
using Meldaren.Models.Interfaces;
using System.Collections.Generic;
using UnityEngine;
using Meldaren.QuestionSelector;
using UnityEngine.AddressableAssets;
using Meldaren.Controllers;

namespace Meldaren.Models
{
    public class RingsModel : MonoBehaviour, IModel
    {
        /// <summary>
        /// Each ring model below is used only by its own question kind, both when starting a
        /// question and when applying synced data.
        /// </summary>
        public GameModel GameModel;
        public RingMultipleChoiceTextModel RingMultipleChoiceTextModel;
        public RingSingleChoiceTextModel RingSingleChoiceTextModel;
        public RingMultipleChoiceImagesModel RingMultipleChoiceImagesModel;
        public RingSliderRangeModel RingSliderRangeModel;
        public RingDragAndOrderModel RingDragAndOrderModel;
        public RingDragAndMatchModel RingDragAndMatchModel;

        /// <summary>
        /// When one of these flags is set, the next ChooseRings serves that kind without a random
        /// draw and then clears the flag. They are checked in declaration order, so the first true
        /// flag wins and any later ones wait for following calls. SetRingData also sets them
        /// through each model's OnSkipQuestionAssist.
        /// </summary>
        [Header("Debug options to force Rings Question")]
        public bool MultipleChoiceTextRing;
        public bool SingleChoiceTextRing;
        public bool MultipleChoiceImagesRing;
        public bool SliderRangeRing;
        public bool DragAndOrderRing;
        public bool DragAndMatchRing;

        /// <summary>
        /// Keys used with RingSelector and in analytics. They differ from the names GameModel uses:
        /// "multipleChoiceImage" here corresponds to "MultipleChoiceImages" there.
        /// RingQuestionsAvailable maps the GameModel names to these keys.
        /// </summary>
        private const string MULTIPLE_CHOICE_TEXT = "multipleChoiceText";
        private const string SINGLE_CHOICE_TEXT = "singleChoiceText";
        private const string MULTIPLE_CHOICE_IMAGE = "multipleChoiceImage";
        private const string SLIDER_RANGE = "sliderRange";
        private const string DRAG_AND_ORDER = "dragAndOrder";
        private const string DRAG_AND_MATCH = "dragAndMatch";

        /// <summary>
        /// While true, SelectRing draws a kind but starts nothing; only TestProbability sets it.
        /// </summary>
        private bool testing;
        private RingSelector ringSelector;
        
        
        /// <summary>
        /// Round-trips the global rings config through JSON on every read, which yields a new
        /// object each time. Edits to the result therefore never reach GlobalConfigModel, and each
        /// access pays for a full serialize and deserialize.
        /// </summary>
        private RingConfig RingConfig => JsonConvert
            .DeserializeObject<RingConfig>(JsonConvert
            .SerializeObject(GlobalConfigModel.GlobalConfig.RingsConfig));
        
        public bool OverrideNormalRingQuestions => RingConfig.OverrideNormalRingQuestions;

        /// <summary>
        /// Initialisation is synchronous: it reports completion at once and never invokes
        /// OnInitFailed.
        /// </summary>
        public void Init(System.Action<IModel> OnInitCompleted, System.Action<IModel, string> OnInitFailed) => OnInitCompleted?.Invoke(this);

        public void ChooseRings()
        {
            // A new selector is built on every call, so probabilities and filters from an earlier
            // round are not carried over.
            this.ringSelector = new RingSelector();
            ringSelector.SetProbabilities(RingConfig.Probabilities);
            
            // Forced kinds skip both the availability filter and the probabilities. If GameModel
            // has no question of that kind, the failure callback still falls through to the
            // selector.
            if (MultipleChoiceTextRing)
            {
                MultiChoiceText();
                MultipleChoiceTextRing = false;
                return;
            }

            if (SingleChoiceTextRing)
            {
                SingleChoiceText();
                SingleChoiceTextRing = false;
                return;
            }

            if (MultipleChoiceImagesRing)
            {
                MultiChoiceImage();
                MultipleChoiceImagesRing = false;
                return;
            }

            if (SliderRangeRing)
            {
                SliderRange();
                SliderRangeRing = false;
                return;
            }

            if (DragAndOrderRing)
            {
                DragAndOrder();
                DragAndOrderRing = false;
                return;
            }

            if (DragAndMatchRing)
            {
                DragAndMatch();
                DragAndMatchRing = false;
                return;
            }

            // Despite its name, RingQuestionsAvailable returns the kinds that are unavailable,
            // already converted to the selector's keys. That is the list handed to the filter
            // here.
            ringSelector.SetProbabilitiesFilter(RingQuestionsAvailable());

            // GetRandomRing may return null; SelectRing treats null as "no ring kind left" and
            // serves a normal question instead.
            SelectRing(ringSelector.GetRandomRing());
        }

        /// <summary>
        /// Runs 100 draws with the testing flag set, so SelectRing picks kinds without starting
        /// questions. It runs from the component's context menu in the editor.
        /// </summary>
        [ContextMenu("TestProbability")]
        public void TestProbability()
        {
            testing = true;

            for (int i = 0; i < 100; i++)
            {
                ChooseRings();
            }

            testing = false;
        }

        private void SelectRing(string randomRing)
        {
            // A null pick ends the ring path. A normal question is chosen, and the ring is logged
            // as not served with the reason fallback_to_normal_question and the player's selected
            // ring category.
            if (randomRing == null)
            {
                GameModel.ChooseQuestion();
                AnalyticsController.Instance.AnalyticModel.QuestionsMetrics.LogRingQuestionServed(false, 
                    "fallback_to_normal_question", 
                    GameModel.gameData.CurrentPlayer.SelectedRingCategoryId);
                return;
            }
                
            // During TestProbability the pick is discarded. A key that matches none of the six
            // constants also starts nothing, and no fallback question is chosen for it.
            if (!testing)
            {
                switch (randomRing)
                {
                    case MULTIPLE_CHOICE_TEXT: MultiChoiceText(); break;
                    case SINGLE_CHOICE_TEXT: SingleChoiceText(); break;
                    case MULTIPLE_CHOICE_IMAGE: MultiChoiceImage(); break;
                    case SLIDER_RANGE: SliderRange(); break;
                    case DRAG_AND_ORDER: DragAndOrder(); break;
                    case DRAG_AND_MATCH: DragAndMatch(); break;
                }
            }
        }

        /// <summary>
        /// Template shared by all six starters. GameModel.ChooseRingQuestion gets GameModel's name
        /// for the kind plus two callbacks. On success, the current question's ring data and time
        /// limit go into a fresh config, and the kind's model is initialised. On failure,
        /// GetNextRing is asked for a kind other than this one and the result re-enters SelectRing.
        /// The chain stops once a kind starts or the selector returns null.
        /// </summary>
        private void MultiChoiceText()
        {
            GameModel.ChooseRingQuestion("MultiChoiceText", () =>
            {
                RingMultipleChoiceTextConfig config = new RingMultipleChoiceTextConfig();
                // CurrentQuestion is read inside the success callback, after ChooseRingQuestion
                // has reported a question. The ring data is passed to the model as a JSON string,
                // not as an object.
                config.Question = JsonConvert.SerializeObject(GameModel.GameData.CurrentQuestion.RingData);
                config.TotalTime = GameModel.GameData.CurrentQuestion.TimeAllowed;
                RingMultipleChoiceTextModel.InitBonus(config, true, GameModel.GameData.CurrentPlayer.UserId);
                // Assignment, not subscription, so this replaces any handler left from an earlier
                // question or from SetRingData. When the model updates, GameModel.EndRingQuestion
                // receives IsWinner and a callback that hands the points earned back to the same
                // model.
                RingMultipleChoiceTextModel.OnRingDataUpdate = () =>
                    GameModel.EndRingQuestion(
                        RingMultipleChoiceTextModel.RingData.IsWinner,
                        (pointsToEarn) => RingMultipleChoiceTextModel.OnRingDataUpdated(pointsToEarn)
                    );
                
                // The served event is logged only on this success path; failures log nothing until
                // a kind succeeds or the null fallback runs.
                AnalyticsController.Instance.AnalyticModel.QuestionsMetrics.LogRingQuestionServed(true, 
                    MULTIPLE_CHOICE_TEXT, 
                    GameModel.gameData.CurrentPlayer.SelectedRingCategoryId);
                
            }, () => { SelectRing(ringSelector.GetNextRing(MULTIPLE_CHOICE_TEXT)); });
        }

        /// <summary>
        /// Same flow as MultiChoiceText, using the single-choice model and its key.
        /// </summary>
        private void SingleChoiceText()
        {
            GameModel.ChooseRingQuestion("SingleChoiceText", () =>
            {
                RingSingleChoiceTextConfig config = new RingSingleChoiceTextConfig();
                config.Question = JsonConvert.SerializeObject(GameModel.GameData.CurrentQuestion.RingData);
                config.TotalTime = GameModel.GameData.CurrentQuestion.TimeAllowed;
                RingSingleChoiceTextModel.InitBonus(config, true, GameModel.GameData.CurrentPlayer.UserId);
                RingSingleChoiceTextModel.OnRingDataUpdate = () =>
                    GameModel.EndRingQuestion(
                        RingSingleChoiceTextModel.RingData.IsWinner,
                        (pointsToEarn) => RingSingleChoiceTextModel.OnRingDataUpdated(pointsToEarn)
                    );
                
                AnalyticsController.Instance.AnalyticModel.QuestionsMetrics.LogRingQuestionServed(true, 
                    SINGLE_CHOICE_TEXT,
                    GameModel.gameData.CurrentPlayer.SelectedRingCategoryId);
                
            }, () => { SelectRing(ringSelector.GetNextRing(SINGLE_CHOICE_TEXT)); });
        }
        
        /// <summary>
        /// GameModel knows this kind as "MultipleChoiceImages" while the selector and analytics use
        /// MULTIPLE_CHOICE_IMAGE. The two names must stay paired with the mapping in
        /// RingQuestionsAvailable.
        /// </summary>
        private void MultiChoiceImage()
        {
            GameModel.ChooseRingQuestion("MultipleChoiceImages", () =>
            {
                RingMultipleChoiceImagesConfig config = new RingMultipleChoiceImagesConfig();
                config.Question = JsonConvert.SerializeObject(GameModel.GameData.CurrentQuestion.RingData);
                config.TotalTime = GameModel.GameData.CurrentQuestion.TimeAllowed;
                RingMultipleChoiceImagesModel.InitBonus(config, true, GameModel.GameData.CurrentPlayer.UserId);
                RingMultipleChoiceImagesModel.OnRingDataUpdate = () => GameModel.EndRingQuestion(
                    RingMultipleChoiceImagesModel.RingData.IsWinner,
                    (pointsToEarn) => RingMultipleChoiceImagesModel.OnRingDataUpdated(pointsToEarn));
                
                AnalyticsController.Instance.AnalyticModel.QuestionsMetrics.LogRingQuestionServed(true, 
                    MULTIPLE_CHOICE_IMAGE,
                    GameModel.gameData.CurrentPlayer.SelectedRingCategoryId);
                
            }, () => { SelectRing(ringSelector.GetNextRing(MULTIPLE_CHOICE_IMAGE)); });
        }
        
        /// <summary>
        /// Same flow as MultiChoiceText, using the slider-range model and its key.
        /// </summary>
        private void SliderRange()
        {
            GameModel.ChooseRingQuestion("SliderRange", () =>
            {
                RingSliderRangeConfig config = new RingSliderRangeConfig();
                config.Question = JsonConvert.SerializeObject(GameModel.GameData.CurrentQuestion.RingData);
                config.TotalTime = GameModel.GameData.CurrentQuestion.TimeAllowed;
                RingSliderRangeModel.InitBonus(config, true, GameModel.GameData.CurrentPlayer.UserId);
                RingSliderRangeModel.OnRingDataUpdate = () => GameModel.EndRingQuestion(
                    RingSliderRangeModel.RingData.IsWinner,
                    (pointsToEarn) => RingSliderRangeModel.OnRingDataUpdated(pointsToEarn));
                
                AnalyticsController.Instance.AnalyticModel.QuestionsMetrics.LogRingQuestionServed(true, 
                    SLIDER_RANGE,
                    GameModel.gameData.CurrentPlayer.SelectedRingCategoryId);
                
            }, () => { SelectRing(ringSelector.GetNextRing(SLIDER_RANGE)); });
        }
        
        /// <summary>
        /// Same flow as MultiChoiceText, using the drag-and-order model and its key.
        /// </summary>
        private void DragAndOrder()
        {
            GameModel.ChooseRingQuestion("DragAndOrder", () =>
            {
                RingDragAndOrderConfig config = new RingDragAndOrderConfig();
                config.Question = JsonConvert.SerializeObject(GameModel.GameData.CurrentQuestion.RingData);
                config.TotalTime = GameModel.GameData.CurrentQuestion.TimeAllowed;
                RingDragAndOrderModel.InitBonus(config, true, GameModel.GameData.CurrentPlayer.UserId);
                RingDragAndOrderModel.OnRingDataUpdate = () => GameModel.EndRingQuestion(
                    RingDragAndOrderModel.RingData.IsWinner,
                    (pointsToEarn) => RingDragAndOrderModel.OnRingDataUpdated(pointsToEarn));
                
                AnalyticsController.Instance.AnalyticModel.QuestionsMetrics.LogRingQuestionServed(true, 
                    DRAG_AND_ORDER,
                    GameModel.gameData.CurrentPlayer.SelectedRingCategoryId);
                
            }, () => { SelectRing(ringSelector.GetNextRing(DRAG_AND_ORDER)); });
        }
        
        /// <summary>
        /// Same flow as MultiChoiceText, using the drag-and-match model and its key.
        /// </summary>
        private void DragAndMatch()
        {
            GameModel.ChooseRingQuestion("DragAndMatch", () =>
            {
                RingDragAndMatchConfig config = new RingDragAndMatchConfig();
                config.Question = JsonConvert.SerializeObject(GameModel.GameData.CurrentQuestion.RingData);
                config.TotalTime = GameModel.GameData.CurrentQuestion.TimeAllowed;
                RingDragAndMatchModel.InitBonus(config, true, GameModel.GameData.CurrentPlayer.UserId);
                RingDragAndMatchModel.OnRingDataUpdate = () => GameModel.EndRingQuestion(
                    RingDragAndMatchModel.RingData.IsWinner,
                    (pointsToEarn) => RingDragAndMatchModel.OnRingDataUpdated(pointsToEarn));
                
                AnalyticsController.Instance.AnalyticModel.QuestionsMetrics.LogRingQuestionServed(true, 
                    DRAG_AND_MATCH,
                    GameModel.gameData.CurrentPlayer.SelectedRingCategoryId);
                
            }, () => { SelectRing(ringSelector.GetNextRing(DRAG_AND_MATCH)); });
        }

        /// <summary>
        /// hostState names the view the host is showing and selects which model receives its slice
        /// of syncData. On the host, a model update ends the question through GameModel as in the
        /// starters. On other clients it only raises the model's OnRingQuestionEnded event, after
        /// crediting the ring if the synced data marks a winner. An unrecognised hostState changes
        /// nothing, but OnSuccess is still invoked.
        /// </summary>
        public void SetRingData(SyncData syncData, bool isHost, string hostState, System.Action OnSuccess)
        {
            switch (hostState)
            {
                case "RingMultipleChoiceTextView":
                    // The host passes the method group OnRingDataUpdated here, where the starters
                    // wrap it in a lambda; both forward the points to the model.
                    RingMultipleChoiceTextModel.SetRingData(syncData.RingMultipleChoiceTextData, isHost);
                    if (isHost)
                    {
                        RingMultipleChoiceTextModel.OnRingDataUpdate = () =>
                            GameModel.EndRingQuestion(
                                RingMultipleChoiceTextModel.RingData.IsWinner,
                                RingMultipleChoiceTextModel.OnRingDataUpdated
                            );
                    }
                    else
                    {
                        // Non-host clients record the won ring from synced data, keyed by the
                        // PlayerId carried in that data rather than the local player.
                        if (syncData.RingMultipleChoiceTextData.IsWinner)
                            EnsureWonRingCollected(syncData.RingMultipleChoiceTextData.PlayerId);

                        RingMultipleChoiceTextModel.OnRingDataUpdate = () => RingMultipleChoiceTextModel.OnRingQuestionEnded?.Invoke();
                    }

                    // Skipping via the assist sets the force flag, so the next ChooseRings serves
                    // this same kind again without a random draw.
                    RingMultipleChoiceTextModel.OnSkipQuestionAssist = () => { MultipleChoiceTextRing = true; };
                    break;

                case "RingSingleChoiceTextView":
                    RingSingleChoiceTextModel.SetRingData(syncData.RingSingleChoiceTextData, isHost);
                    if(isHost)
                    {
                        RingSingleChoiceTextModel.OnRingDataUpdate = () => GameModel.EndRingQuestion(
                            RingSingleChoiceTextModel.RingData.IsWinner,
                            RingSingleChoiceTextModel.OnRingDataUpdated);
                    }
                    else
                    {
                        if (syncData.RingSingleChoiceTextData.IsWinner)
                            EnsureWonRingCollected(syncData.RingSingleChoiceTextData.PlayerId);

                        RingSingleChoiceTextModel.OnRingDataUpdate = () => RingSingleChoiceTextModel.OnRingQuestionEnded?.Invoke();
                    }

                    // Same skip behaviour as the multiple-choice text case.
                    RingSingleChoiceTextModel.OnSkipQuestionAssist = () => { SingleChoiceTextRing = true; };
                    break;

                case "RingMultipleChoiceImagesView":
                    RingMultipleChoiceImagesModel.SetRingData(syncData.RingMultipleChoiceImagesData, isHost);
                    if (isHost)
                    {
                        RingMultipleChoiceImagesModel.OnRingDataUpdate = () => GameModel.EndRingQuestion(
                            RingMultipleChoiceImagesModel.RingData.IsWinner,
                            RingMultipleChoiceImagesModel.OnRingDataUpdated);
                    }
                    else
                    {
                        if (syncData.RingMultipleChoiceImagesData.IsWinner)
                            EnsureWonRingCollected(syncData.RingMultipleChoiceImagesData.PlayerId);

                        RingMultipleChoiceImagesModel.OnRingDataUpdate = () => RingMultipleChoiceImagesModel.OnRingQuestionEnded?.Invoke();
                    }

                        // Same skip behaviour as the other cases: the next ChooseRings serves
                        // multiple-choice images again.
                        RingMultipleChoiceImagesModel.OnSkipQuestionAssist = () => { MultipleChoiceImagesRing = true; };
                    break;

                case "RingSliderRangeView":
                    RingSliderRangeModel.SetRingData(syncData.RingSliderRangeData, isHost);
                    if (isHost)
                    {
                        RingSliderRangeModel.OnRingDataUpdate = () => GameModel.EndRingQuestion(
                            RingSliderRangeModel.RingData.IsWinner,
                            RingSliderRangeModel.OnRingDataUpdated);
                    }
                    else
                    {
                        if (syncData.RingSliderRangeData.IsWinner)
                            EnsureWonRingCollected(syncData.RingSliderRangeData.PlayerId);

                        RingSliderRangeModel.OnRingDataUpdate = () => RingSliderRangeModel.OnRingQuestionEnded?.Invoke();
                    }

                    // Same skip behaviour: the next ChooseRings serves the slider-range kind
                    // again.
                    RingSliderRangeModel.OnSkipQuestionAssist = () => { SliderRangeRing = true; };
                    break;

                case "RingDragAndOrderView":
                    RingDragAndOrderModel.SetRingData(syncData.RingDragAndOrderData, isHost);
                    if (isHost)
                    {
                        RingDragAndOrderModel.OnRingDataUpdate = () => GameModel.EndRingQuestion(
                            RingDragAndOrderModel.RingData.IsWinner,
                            RingDragAndOrderModel.OnRingDataUpdated);
                    }
                    else
                    {
                        if (syncData.RingDragAndOrderData.IsWinner)
                            EnsureWonRingCollected(syncData.RingDragAndOrderData.PlayerId);

                        RingDragAndOrderModel.OnRingDataUpdate = () => RingDragAndOrderModel.OnRingQuestionEnded?.Invoke();
                    }

                    // Same skip behaviour: the next ChooseRings serves the drag-and-order kind
                    // again.
                    RingDragAndOrderModel.OnSkipQuestionAssist = () => { DragAndOrderRing = true; };
                    break;

                case "RingDragAndMatchView":
                    RingDragAndMatchModel.SetRingData(syncData.RingDragAndMatchData, isHost);
                    if (isHost)
                    {
                        RingDragAndMatchModel.OnRingDataUpdate = () => GameModel.EndRingQuestion(
                            RingDragAndMatchModel.RingData.IsWinner,
                            RingDragAndMatchModel.OnRingDataUpdated);
                    }
                    else
                    {
                        if (syncData.RingDragAndMatchData.IsWinner)
                            EnsureWonRingCollected(syncData.RingDragAndMatchData.PlayerId);

                        RingDragAndMatchModel.OnRingDataUpdate = () => RingDragAndMatchModel.OnRingQuestionEnded?.Invoke();
                    }

                    // Same skip behaviour: the next ChooseRings serves the drag-and-match kind
                    // again.
                    RingDragAndMatchModel.OnSkipQuestionAssist = () => { DragAndMatchRing = true; };
                    break;
            }

            // Runs after every branch, including an unmatched hostState.
            OnSuccess?.Invoke();
        }

        /// <summary>
        /// Credits the selected ring's colour to the given player. Nothing is recorded when
        /// GameModel has no selected ring.
        /// </summary>
        private void EnsureWonRingCollected(int playerId)
        {
            if (GameModel.GameData.SelectedRing != null)
            {
                GameModel.AddRingCollected(playerId, GameModel.GameData.SelectedRing.Color);
            }
        }
        
        /// <summary>
        /// Returns IsAnswersSelected from the slice matching hostState. It returns false when
        /// hostState matches none of the six views or the matching slice is null, so false can mean
        /// either "no answer yet" or "nothing to read".
        /// </summary>
        public bool GetRingAnswerState(SyncData syncData, string hostState)
        {
            if (hostState == "RingMultipleChoiceTextView" && syncData.RingMultipleChoiceTextData != null)
            {
                return syncData.RingMultipleChoiceTextData.IsAnswersSelected;
            }

            if (hostState == "RingSingleChoiceTextView" && syncData.RingSingleChoiceTextData != null)
            {
                return syncData.RingSingleChoiceTextData.IsAnswersSelected;
            }

            if (hostState == "RingMultipleChoiceImagesView" && syncData.RingMultipleChoiceImagesData != null)
            {
                return syncData.RingMultipleChoiceImagesData.IsAnswersSelected;
            }

            if (hostState == "RingSliderRangeView" && syncData.RingSliderRangeData != null)
            {
                return syncData.RingSliderRangeData.IsAnswersSelected;
            }

            if (hostState == "RingDragAndOrderView" && syncData.RingDragAndOrderData != null)
            {
                return syncData.RingDragAndOrderData.IsAnswersSelected;
            }

            if (hostState == "RingDragAndMatchView" && syncData.RingDragAndMatchData != null)
            {
                return syncData.RingDragAndMatchData.IsAnswersSelected;
            }

            return false;
        }

        /// <summary>
        /// Builds the filter list for RingSelector from GameModel.RingQuestionAvailable. For
        /// example, if only "SliderRange" and "DragAndMatch" report unavailable, the result is
        /// ["sliderRange", "dragAndMatch"]. When every kind is available the list is empty, so the
        /// filter excludes nothing.
        /// </summary>
        public List<string> RingQuestionsAvailable()
        {
            // These are GameModel's names for the kinds, the same strings the starters pass to
            // ChooseRingQuestion.
            string[] ringQuestions = new string[]
            {
                "MultiChoiceText",
                "SingleChoiceText",
                "MultipleChoiceImages",
                "SliderRange",
                "DragAndOrder",
                "DragAndMatch"
            };

            List<string> ringquestionsUnavailable = new List<string>();
            foreach (var ringQuestion in ringQuestions)
            {
                if (!GameModel.RingQuestionAvailable(ringQuestion))
                {
                    // Every name in the array has a case below, so this empty default is always
                    // overwritten before being added.
                    string ringQuestionChoosed = string.Empty;
                    switch (ringQuestion)
                    {
                        case ("MultiChoiceText"):
                            ringQuestionChoosed = MULTIPLE_CHOICE_TEXT;
                            break;
                        case ("SingleChoiceText"):
                            ringQuestionChoosed = SINGLE_CHOICE_TEXT;
                            break;
                        case ("MultipleChoiceImages"):
                            ringQuestionChoosed = MULTIPLE_CHOICE_IMAGE;
                            break;
                        case ("SliderRange"):
                            ringQuestionChoosed = SLIDER_RANGE;
                            break;
                        case ("DragAndOrder"):
                            ringQuestionChoosed = DRAG_AND_ORDER;
                            break;
                        case ("DragAndMatch"):
                            ringQuestionChoosed = DRAG_AND_MATCH;
                            break;
                    }
                    // Entries appear in the array's order, one per unavailable kind.
                    ringquestionsUnavailable.Add(ringQuestionChoosed);
                }
            }
            return ringquestionsUnavailable;
            
        }
    }
}
