/*
 * Decides whether the current player gets a bonus on this turn and, if so, which one. Select first
 * filters the configured bonuses by game type, category and player. It then rebuilds a per-round
 * schedule of NoBonus, Even and Odd states up to the rounds played and reads the state of the
 * latest round. Players at even list positions can win in Even rounds and those at odd positions
 * in Odd rounds, each at most once per round, tracked by flags that are reset whenever the round
 * number changes. A winner's bonus is drawn by weighted random choice over the filtered list.
 */
using System.Collections.Generic;
using Meldaren.Data;
using UnityEngine;

public class BonusSelector
{
    /// <summary>
    /// NoBonus rounds give nothing; Even rounds are open to players at even indices of
    /// gameData.Players, Odd rounds to those at odd indices.
    /// </summary>
    public enum BonusState { NoBonus, Even, Odd }

    /// <summary>
    /// Keeps its previous value when RoundsPlayed is 0, because the schedule lookup is skipped
    /// then.
    /// </summary>
    public BonusState CurrentState { get; private set; }

    // Debug
    public List<BonusState> BonusStateSequence;
    /// <summary>
    /// Refilled by GetBonusesForGameType on each Select; GetRandomBonus draws from it, so it must
    /// be filled first.
    /// </summary>
    public List<BonusProbability> AvailableBonuses; // Bonus types filtered from gametype

    // Probability calculation
    public float[] CumulativeProbability;

    private GameData gameData;
    private BonusConfig bonusConfig;

    // Even, Odd turns
    public int PreviousRound; // To track if we are in a new round
    /// <summary>
    /// Keyed by player name; a value turns true once that player has received a bonus in the
    /// current round.
    /// </summary>
    public Dictionary<string, bool> GivenEvenTurns;
    public Dictionary<string, bool> GivenOddTurns;

    // Constructor for unit tests
    public BonusSelector(BonusConfig bonusConfig)
    {
        // Leaves gameData and the turn dictionaries null, so without further setup only
        // GetRandomBonus, which reads just AvailableBonuses, can run.
        this.bonusConfig = bonusConfig;
        AvailableBonuses = new List<BonusProbability>();
    }
    
    public BonusSelector(GameData gameData, BonusConfig bonusConfig)
    {
        this.gameData = gameData;
        this.bonusConfig = bonusConfig;
        CurrentState = BonusState.NoBonus;

        GivenEvenTurns = new Dictionary<string, bool>();
        GivenOddTurns = new Dictionary<string, bool>();
        PreviousRound = 0;
        
        AvailableBonuses = new List<BonusProbability>();
        
        // Seeds every player's flag to false, so the first round needs no reset.
        InitEvenOddTurns();
    }

    /// <summary>
    /// Sorts players by list index: 0, 2, 4... go to GivenEvenTurns and 1, 3, 5... go to
    /// GivenOddTurns, all set to false. Existing keys are overwritten, not removed.
    /// </summary>
    private void InitEvenOddTurns()
    {   
        for (int i = 0; i < gameData.Players.Count; i++)
        {
            Player player = gameData.Players[i];
            if (i % 2 == 0)
            {
                GivenEvenTurns[player.Name] = false;
            }
            else
            {
                GivenOddTurns[player.Name] = false;
            }
        }
    }
    
    public BonusProbability Select()
    {
        // Filtering must come first because GetRandomBonus draws from AvailableBonuses.
        GetBonusesForGameType();
        
        return SelectWithFixedSkip();
    }

    // Pattern: even state/no state, then odd state/no state, and next round one more skip.
    private BonusProbability SelectWithIncrementalSkip()
    {
        int skipInitialRounds = 2; // Pattern starts after the first 2 rounds
        int increment = 1;
        
        BonusStateSequence = new List<BonusState>();
        
        // No bonus for initial rounds
        int i = 0;
        
        // Runs once per new round, so each player can receive at most one bonus per round.
        if (PreviousRound != gameData.RoundsPlayed)
        {
            PreviousRound = gameData.RoundsPlayed;
            InitEvenOddTurns();
        }
        
        while (i < skipInitialRounds)
        {
            BonusStateSequence.Add(BonusState.NoBonus);
            i++;
        }
        
        // Pattern alternating even and odd, with increasing gaps of zero bonus
        while (i < gameData.RoundsPlayed)
        {
            // Check if even
            BonusStateSequence.Add(BonusState.Even);
            i++;
            
            // Check if no bonus
            BonusStateSequence.Add(BonusState.NoBonus);
            i++;
            
            // Check if odd
            BonusStateSequence.Add(BonusState.Odd);
            i++;
            
            // Check in increment of zero bonus
            increment++;
            // increment is raised before use, so the gaps grow 2, 3, 4...: rounds 1-2 NoBonus, 3
            // Even, 4 NoBonus, 5 Odd, 6-7 NoBonus, 8 Even, 9 NoBonus, 10 Odd, 11-13 NoBonus.
            for (int j = 0; j < increment; j++)
            {
                BonusStateSequence.Add(BonusState.NoBonus);
                i++;
            }
        }

        // Each pass appends whole groups, so the list can run past RoundsPlayed but is never
        // shorter, and index RoundsPlayed - 1 is in range.
        int stateIdx = gameData.RoundsPlayed - 1;
        if (stateIdx >= 0)
        {
            CurrentState = BonusStateSequence[stateIdx];
        }

        // Given bonus to a player
        if ((CurrentState == BonusState.Even) && (GivenEvenTurns.ContainsKey(gameData.CurrentPlayer.Name)) && !GivenEvenTurns[gameData.CurrentPlayer.Name])
        {
            // ContainsKey keeps odd-position players out of Even rounds; setting the flag blocks a
            // second bonus for this player until the round changes.
            GivenEvenTurns[gameData.CurrentPlayer.Name] = true;
            BonusProbability bonus = GetRandomBonus();
            Debug.Log($"[BonusSelector] round={gameData.RoundsPlayed} state={CurrentState} bonus={bonus.Id} player={gameData.CurrentPlayer.Name}");
            return bonus;
        }

        if ((CurrentState == BonusState.Odd) && (GivenOddTurns.ContainsKey(gameData.CurrentPlayer.Name)) && !GivenOddTurns[gameData.CurrentPlayer.Name])
        {
            GivenOddTurns[gameData.CurrentPlayer.Name] = true;
            BonusProbability bonus = GetRandomBonus();
            Debug.Log($"[BonusSelector] round={gameData.RoundsPlayed} state={CurrentState} bonus={bonus.Id} player={gameData.CurrentPlayer.Name}");
            return bonus;
        }

        Debug.Log($"[BonusSelector] round={gameData.RoundsPlayed} state={CurrentState} bonus=null player={gameData.CurrentPlayer.Name}");
        return null;
    }

    // Pattern: a fixed number of rounds without bonus at game start, then alternating even/odd, with a single round without bonus between each bonus, repeating throughout the game.
    private BonusProbability SelectWithFixedSkip()
    {
        BonusStateSequence = new List<BonusState>();

        // No bonus for initial rounds
        int i = 0;

        if (PreviousRound != gameData.RoundsPlayed)
        {
            PreviousRound = gameData.RoundsPlayed;
            InitEvenOddTurns();
        }
        
        // With BonusFreeRounds 2 the schedule is NoBonus, NoBonus, Even, Odd, NoBonus, Even, Odd,
        // NoBonus..., so round 3 is Even, round 4 Odd and round 5 NoBonus.
        while (i < bonusConfig.BonusFreeRounds)
        {
            BonusStateSequence.Add(BonusState.NoBonus);
            i++;
        }

        // Pattern alternating even and odd, with a single round of zero bonus after each pair
        while (i < gameData.RoundsPlayed)
        {
            // Check if even
            BonusStateSequence.Add(BonusState.Even);
            i++;
            
            // Check if odd
            BonusStateSequence.Add(BonusState.Odd);
            i++;
            
            BonusStateSequence.Add(BonusState.NoBonus);
            i++;
        }

        // Each pass appends three entries, so the list is at least RoundsPlayed long. For example,
        // RoundsPlayed 4 with 2 free rounds builds 5 entries and reads index 3, which is Odd.
        int stateIdx = gameData.RoundsPlayed - 1;
        if (stateIdx >= 0)
        {
            CurrentState = BonusStateSequence[stateIdx];
        }

        // Given bonus to a player
        if ((CurrentState == BonusState.Even) && (GivenEvenTurns.ContainsKey(gameData.CurrentPlayer.Name)) && !GivenEvenTurns[gameData.CurrentPlayer.Name])
        {
            GivenEvenTurns[gameData.CurrentPlayer.Name] = true;
            BonusProbability bonus = GetRandomBonus();
            Debug.Log($"[BonusSelector] round={gameData.RoundsPlayed} state={CurrentState} bonus={bonus.Id} player={gameData.CurrentPlayer.Name}");
            return bonus;
        }
        
        if ((CurrentState == BonusState.Odd) && (GivenOddTurns.ContainsKey(gameData.CurrentPlayer.Name)) && !GivenOddTurns[gameData.CurrentPlayer.Name])
        {
            GivenOddTurns[gameData.CurrentPlayer.Name] = true;
            BonusProbability bonus = GetRandomBonus();
            Debug.Log($"[BonusSelector] round={gameData.RoundsPlayed} state={CurrentState} bonus={bonus.Id} player={gameData.CurrentPlayer.Name}");
            return bonus;
        }

        Debug.Log($"[BonusSelector] round={gameData.RoundsPlayed} state={CurrentState} bonus=null player={gameData.CurrentPlayer.Name}");
        // Also reached when the state matches but the player already received a bonus this round
        // or sits at the other parity.
        return null;
    }
    
    // Single value probability
    private BonusProbability SelectWithSingleValue()
    {
        // Only after a number of free rounds, only then assign a random bonus with a given probability
        BonusProbability bonus = null;
        // Unlike the schedule methods, this ignores player parity and per-round flags; each call
        // is an independent draw.
        if (gameData.RoundsPlayed >= bonusConfig.BonusFreeRounds && Random.Range(0f, 1f) < bonusConfig.BonusProbability)
        {
            bonus = GetRandomBonus();
        }
        
        return bonus;
    }

    private void GetBonusesForGameType()
    {
        // Clearing first keeps entries from a previous turn out when the category or player
        // changes.
        AvailableBonuses.Clear(); // Repopulate each turn in case category changes

        foreach (var bonusProbability in bonusConfig.Probabilities) // WeightedSelected bonus taken from config
        {
            // Ids matched by no branch are never offered; a duplicate Id in the config is added
            // twice, which doubles its weight.
            if (bonusProbability.Id == "spinToWin" && gameData.GameType == Game.Type.Standard)
            {
                AvailableBonuses.Add(bonusProbability);
            }
            else if (bonusProbability.Id == "pitfall" && gameData.CurrentCategory != null && !gameData.CurrentCategory.IsRing && !gameData.CurrentPlayer.AreAllRingsCollected())
            {
                AvailableBonuses.Add(bonusProbability);
            }
            else if (bonusProbability.Id == "pointsgrab" && gameData.GameType == Game.Type.Points)
            {
                AvailableBonuses.Add(bonusProbability);
            }
            else if (bonusProbability.Id == "quizbomb" && gameData.GameType == Game.Type.Standard)
            {
                AvailableBonuses.Add(bonusProbability);
            }
            else if (bonusProbability.Id == "jackpot" && gameData.GameType == Game.Type.Points)
            {
                AvailableBonuses.Add(bonusProbability);
            }
            else if (bonusProbability.Id == "prequestion")
            {
                // Offered in every game type and state.
                AvailableBonuses.Add(bonusProbability);
            }
        }
    }
    
    public BonusProbability GetRandomBonus()
    {
        // Requires at least one available bonus: with an empty list,
        // CalculateCumulativeProbability indexes element 0 of an empty array and throws.
        float[] bonusProbabilities = new float[AvailableBonuses.Count];
        NormalizeProbabilities(AvailableBonuses, bonusProbabilities);
        
        // ACCUMULATE PROBABILITIES
        float[] cumulativeProbability = new float[AvailableBonuses.Count];
        CalculateCumulativeProbability(bonusProbabilities, cumulativeProbability);
        
        // SELECT RANDOM VALUE BETWEEN 0 AND 1
        float random = Random.Range(0f, 1f);
        
        // GET SELECTED SEGMENT INDEX
        int selectedIdx = 0;
        // Picks the first segment whose upper bound reaches the draw. Weights 2, 1, 1 normalize to
        // 0.5, 0.25, 0.25 and accumulate to 0.5, 0.75, 1.0, so a draw of 0.6 selects index 1. If
        // rounding leaves every bound below the draw, index 0 is kept.
        for (int i = 0; i < cumulativeProbability.Length; i++)
        {
            if (cumulativeProbability[i] >= random)
            {
                selectedIdx = i;
                break;
            }
        }

        return AvailableBonuses[selectedIdx];
    }
    
    /// <summary>
    /// Fills the output in list order with each weight divided by the total. When the total is 0
    /// the output stays all zeros, every cumulative bound is 0, and the selection falls back to
    /// index 0.
    /// </summary>
    private void NormalizeProbabilities(List<BonusProbability> bonusConfigProbabilities, float[] bonusProbabilities)
    {
        // NORMALIZE PROBABILITIES
        float totalProb = 0f;
        for (int i = 0; i < bonusConfigProbabilities.Count; i++)
        {
            totalProb += bonusConfigProbabilities[i].Probability;
        }
        
        // AVOID 0/0 SCENARIOS
        if (totalProb != 0)
        {
            for (int i = 0; i < bonusConfigProbabilities.Count; i++)
            {
                bonusProbabilities[i] = bonusConfigProbabilities[i].Probability / totalProb;
            }
        }
    }
    
    /// <summary>
    /// Each entry is the running sum of the normalized weights up to and including that index, so
    /// the last entry is about 1 when the total weight was positive.
    /// </summary>
    private void CalculateCumulativeProbability(float[] bonusProbabilities, float[] cumulativeProbability)
    {
        cumulativeProbability[0] = bonusProbabilities[0];
        for (int i = 1; i < bonusProbabilities.Length; i++)
        {
            cumulativeProbability[i] = cumulativeProbability[i - 1] + bonusProbabilities[i];
        }
        
        // Exposes the array built here through the public field.
        CumulativeProbability = cumulativeProbability;
    }
}
