/*
 * Defines a ScriptableObject asset, created from the Board/Game Board menu, that names a default
 * space and lists the board's spaces.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Meldaren.Data
{
    [CreateAssetMenu(fileName = "BoardData", menuName = "Board/Game Board")]
    public class BoardData : ScriptableObject
    {
        public BoardSpace DefaultSpace;
        public List<BoardSpace> BoardSpaces = new List<BoardSpace>();
    }
}
