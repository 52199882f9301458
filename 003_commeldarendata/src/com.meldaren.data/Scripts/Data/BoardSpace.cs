/*
 * Makes each board space a ScriptableObject node with an index, a ring flag and links to neighbour
 * spaces; GetNextSpaces turns those links into onward moves by dropping the space a piece came
 * from.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Meldaren.Data
{
    [CreateAssetMenu(fileName = "BoardSpace", menuName = "Board/Board Space")]
    public class BoardSpace : ScriptableObject
    {
        public int Index;

        public bool IsRing;

        public List<BoardSpace> Connections = new List<BoardSpace>();

        /// <summary>
        /// Returns a new list of every connection not equal to currentSpace, in Connections order;
        /// e.g. Connections [A, B, C] with currentSpace B gives [A, C], and a null currentSpace
        /// gives all three.
        /// </summary>
        public List<BoardSpace> GetNextSpaces(BoardSpace currentSpace)
        {
            List<BoardSpace> result = new List<BoardSpace>();

            foreach (BoardSpace space in Connections)
            {
                if (space != currentSpace)
                {
                    result.Add(space);
                }
            }

            return result;
        }
    }
}
