using System.Collections.Generic;
using Meldaren.Data;

namespace Meldaren
{
    /// <summary>
    /// Movement on the virtual board, a graph of BoardSpaces joined by their Connections. A move is exactly as many
    /// steps as the dice shows; a step never goes straight back to the space just left (BoardSpace.GetNextSpaces),
    /// unless the space is a dead end. A player not on the board yet (index -1) starts from the board's default space.
    /// </summary>
    public class VirtualBoardOperations
    {
        /// <summary>The spaces a move of diceRoll steps can end on, each once, in the order found.</summary>
        public List<BoardSpace> PossibleSpaces(BoardSpace defaultSpace, List<BoardSpace> spaces, int currentIndex, int diceRoll)
        {
            var result = new List<BoardSpace>();
            var start = FindSpace(spaces, currentIndex);
            if (start == null)
                start = defaultSpace;
            if (start == null)
                return result;

            Walk(start, null, diceRoll, new List<BoardSpace>(), path =>
            {
                var end = path.Count > 0 ? path[path.Count - 1] : start;
                if (!result.Contains(end))
                    result.Add(end);
                return false;
            });

            return result;
        }

        /// <summary>
        /// The indexes of the spaces stepped on by a move of diceRoll steps from currentIndex to targetIndex, the target
        /// last and the start left out. Without such a move (the start is not on the board, or the target is out of
        /// reach) the path is the target alone.
        /// </summary>
        public List<int> GetMovementPath(List<BoardSpace> spaces, int currentIndex, int targetIndex, int diceRoll)
        {
            var start = FindSpace(spaces, currentIndex);
            var target = FindSpace(spaces, targetIndex);
            List<int> found = null;

            if (start != null && target != null)
            {
                Walk(start, null, diceRoll, new List<BoardSpace>(), path =>
                {
                    if (path.Count == 0 || path[path.Count - 1] != target)
                        return false;

                    found = path.ConvertAll(space => space.Index);
                    return true;
                });
            }

            return found ?? new List<int> { targetIndex };
        }

        /// <summary>The ring spaces of the board.</summary>
        public List<BoardSpace> GetRingSpaces(List<BoardSpace> spaces)
        {
            return spaces.FindAll(space => space != null && space.IsRing);
        }

        private static BoardSpace FindSpace(List<BoardSpace> spaces, int index)
        {
            if (spaces == null || index < 0)
                return null;

            return spaces.Find(space => space != null && space.Index == index);
        }

        // Depth-first over every walk of the remaining steps; onEnd gets the spaces stepped on and returns true to stop.
        private static bool Walk(BoardSpace current, BoardSpace previous, int stepsLeft, List<BoardSpace> path,
            System.Func<List<BoardSpace>, bool> onEnd)
        {
            if (stepsLeft <= 0)
                return onEnd(path);

            var next = current.GetNextSpaces(previous);
            if (next.Count == 0)
                next = current.Connections;

            foreach (var space in next)
            {
                if (space == null)
                    continue;

                path.Add(space);
                var stop = Walk(space, current, stepsLeft - 1, path, onEnd);
                path.RemoveAt(path.Count - 1);
                if (stop)
                    return true;
            }

            return false;
        }
    }
}
