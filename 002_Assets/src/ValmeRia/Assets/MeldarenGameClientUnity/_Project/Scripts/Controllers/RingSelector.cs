using System;
using System.Collections.Generic;
using System.Linq;
using Meldaren.Data;
using Random = UnityEngine.Random;

namespace Meldaren
{
	public class RingConfigBase
	{
	}

	public class RingSelector
	{
		/// <summary>
		/// Held by reference: removals here also change the list passed to SetProbabilities.
		/// </summary>
		private List<RingProbability> Probabilities;

		public void SetProbabilities(List<RingProbability> ringProbabilities)
		{
			Probabilities = new List<RingProbability>();
			Probabilities = ringProbabilities;
		}
	
		/// <summary>
		/// Removes the first entry per listed id; ids with no entry are skipped.
		/// </summary>
		public void SetProbabilitiesFilter(List<string> ringTypes)
		{
			foreach (var ring in ringTypes)
			{
				var ringProb = Probabilities.Find(x => x.Id == ring);
				Probabilities.Remove(ringProb);
			}
		}

		/// <summary>
		/// Weighted pick. Weights 0.2, 0.3 and 0.5 give a total of 1.0; a roll of 0.45 passes 0.2
		/// and stops at 0.5, so the second entry wins. An empty list returns null.
		/// </summary>
		public string GetRandomRing()
		{
			// Sort the list of RingProbability by Probability
			var sortedList = Probabilities.OrderBy(p => p.Probability).ToList();

			// Calculate the total probability
			float totalProbability = 0;
			for (int i = 0; i < sortedList.Count; i++)
			{
				totalProbability += sortedList[i].Probability;
			}

			// Generate a random number within the range of the total probability
			float rand = Random.Range(0f, totalProbability);
			float cumulativeProbability = 0;

			// Loop through the list of RingProbability in ascending order of probability
			// and return the Id when the random number falls within their cumulative probability range
			string selectedPrefabKey = null;
			for (int i = 0; i < sortedList.Count; i++)
			{
				cumulativeProbability += sortedList[i].Probability;
				if (rand < cumulativeProbability)
				{
					selectedPrefabKey = sortedList[i].Id;
					UnityEngine.Debug.Log(sortedList[i].Id);
					break;
				}
			}

			// If none of the rings matches the random number, return null
			return selectedPrefabKey;
		}

		/// <summary>
		/// Drops the given ring, then picks from the rest, so repeated calls never return a removed
		/// ring.
		/// </summary>
		public string GetNextRing(string ring)
		{
			var ringProb = Probabilities.Find(x => x.Id == ring);
			Probabilities.Remove(ringProb);
			return GetRandomRing();
		}
	}
}
