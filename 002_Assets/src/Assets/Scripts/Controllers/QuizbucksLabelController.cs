/*
 * Forwards both quizbucks calls, with their integer argument unchanged, to the assigned
 * QuizbucksLabelModel, adding no logic of its own.
 */
using Meldaren.Models;
using UnityEngine;

namespace Meldaren.Controllers
{
    public class QuizbucksLabelController : MonoBehaviour
    {
        public QuizbucksLabelModel QuizbucksLabelModel;

        public void AddQuizbucks(int quizbucks)
        {
            QuizbucksLabelModel.AddQuizbucks(quizbucks);
        }

        public void SetQuizbucksAmount(int amount)
        {
            QuizbucksLabelModel.SetQuizbucksAmount(amount);
        }
    }
}
