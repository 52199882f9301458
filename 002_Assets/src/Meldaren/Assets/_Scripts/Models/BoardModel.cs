/*
 * Unity component that answers board-movement questions by passing the fields of BoardData to a
 * VirtualBoardOperations helper. The helper is created in Init, so Init must run before any query.
 */
using System;
using System.Collections.Generic;
using Meldaren.Data;
using UnityEngine;

namespace Meldaren.Models
{
    public class BoardModel : MonoBehaviour, IModel
    {
        public BoardData BoardData;
        
        private global::Meldaren.VirtualBoardOperations virtualBoardOperations;

        /// <summary>
        /// Creates the helper and reports success at once. The failure callback is not invoked
        /// here.
        /// </summary>
        public void Init(Action<IModel> OnInitCompleted, Action<IModel, string> OnInitFailed)
        {
            virtualBoardOperations = new global::Meldaren.VirtualBoardOperations();
            
            OnInitCompleted?.Invoke(this);
        }

        /// <summary>
        /// Passes the board's default space and all board spaces along with the current index and
        /// the dice count.
        /// </summary>
        public List<BoardSpace> PossibleSpaces(int currentBoardSpaceIndex, int diceRollCount)
        {
            return virtualBoardOperations.PossibleSpaces(BoardData.DefaultSpace, BoardData.BoardSpaces, currentBoardSpaceIndex, diceRollCount);
        }

        public List<int> GetMovementPath(int currentBoardSpaceIndex, int targetBoardSpace, int diceRollCount)
        {
            return virtualBoardOperations.GetMovementPath(BoardData.BoardSpaces, currentBoardSpaceIndex, targetBoardSpace, diceRollCount);
        }

        public List<BoardSpace> GetRingSpaces()
        {
            return virtualBoardOperations.GetRingSpaces(BoardData.BoardSpaces);
        }
    }
}
