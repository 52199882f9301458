/*
 * Holds a Unity-serialisable list of category id and colour pairs; the Category class here is a
 * plain pair, separate from CategoryData.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Meldaren.Data
{
    [Serializable]
    public class ColorData
    {
        public List<Category> colorDatas = new List<Category>();
    }

    [Serializable]
    public class Category
    {
        public int CategoryId;
        public Color32 CategoryColor;
    }
}
