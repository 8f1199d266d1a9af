/*
 * Maps a game type string to a prefab through the singleton's inspector list. Get returns the
 * first match, or null when none matches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameFactory : Singleton<GameFactory>
{
    [Serializable]
    public class Game
    {
        public string Type;
        public GameObject Prefab;
    }
    [SerializeField]
    internal List<Game> _games;

    public static Game Get(string type)
    {
        return Instance._games.Find(it => it.Type == type);
    }
}
