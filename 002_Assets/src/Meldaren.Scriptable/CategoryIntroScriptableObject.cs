/*
 * Asset type, creatable from the ScriptableObjects menu, that holds a list of category intro
 * entries.
 */
using System.Collections.Generic;
using UnityEngine;
using Meldaren.Data;

[CreateAssetMenu(fileName = "CategoryIntroData", menuName = "ScriptableObjects/CategoryIntroData", order = 2)]
public class CategoryIntroScriptableObject : ScriptableObject
{
    public List<CategoryIntroData> CategoryIntro;
}
