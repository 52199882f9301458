/*
 * Nests the character name enum used by genius and team data. Unity stores enum fields as their
 * integer value, so inserting a name before others shifts the values already saved; Unselected is
 * 10.
 */
namespace Meldaren.Data
{
    public class CharacterData
    {
        [System.Serializable]
        public enum CharacterName
        {
            Einstein,
            Carver,
            Confucius,
            Earhart,
            Lincoln,
            Shakespeare,
            Cleopatra,
            DaVinci,
            Curie,
            Joan,
            Unselected,
            CatBoy,
            CypherX,
            FlumpFlump,
            HARPERLEE,
            Ian,
            Porcupino,
            Salt
        }
    }
}
