/*
 * Holds Inspector references to several models and exposes the component through a static Instance
 * property.
 */
using UnityEngine;

namespace Meldaren.Controllers
{
	public class FirebaseController : MonoBehaviour
	{
		[SerializeField] private Meldaren.Models.FirebaseModel firebaseModel;
		[SerializeField] private Meldaren.Models.ApiModel apiModel;
		[SerializeField] private Meldaren.Models.GameRegistrationModel gameRegistrationModel;
		[SerializeField] private Meldaren.Models.PushNotificationModel pushNotificationModel;
		[SerializeField] private Meldaren.Models.QuestionStatisticsModel questionStatisticsModel;
		[SerializeField] Meldaren.Models.AnalyticsModel analyticsModel;
		[SerializeField] Meldaren.Models.CategoriesModel categoriesModel;
		public static FirebaseController Instance { get; private set; }
		void Awake()
		{
			// Set in Awake so that Instance is available to other scripts' Start, and a later
			// instance's Awake replaces it.
			Instance = this;
		}
	}
}
