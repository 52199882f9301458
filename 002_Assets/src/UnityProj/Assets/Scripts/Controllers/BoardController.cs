/*
 * Thin MonoBehaviour front for BoardModel: the spaces reachable with a dice roll, the movement
 * path to a chosen target space and the ring spaces all come straight from the assigned
 * BoardModel, which must be set before any call.
 */
using Meldaren.Models;
using Meldaren.Data;
using System.Collections.Generic;
using UnityEngine;

namespace Meldaren.Controllers
{
    public class BoardController : MonoBehaviour
    {
        public BoardModel BoardModel;

        public List<BoardSpace> PossibleSpaces(int currentBoardSpaceIndex, int diceRollCount)
        {
            return BoardModel.PossibleSpaces(currentBoardSpaceIndex, diceRollCount);
        }

        public List<int> GetMovementPath(int currentBoardSpaceIndex, int targetBoardSpace, int diceRollCount)
        {
            return BoardModel.GetMovementPath(currentBoardSpaceIndex, targetBoardSpace, diceRollCount);
        }

        public List<BoardSpace> GetRingSpaces()
        {
            return BoardModel.GetRingSpaces();
        }
    }
}
