// Replacement for CardChoiceSpawnUniqueCardPatch: CustomCardCategories, one CardCategory per name.
using System.Collections.Generic;
using UnityEngine;

namespace CardChoiceSpawnUniqueCardPatch.CustomCategories
{
    public class CustomCardCategories
    {
        public static readonly CustomCardCategories instance = new CustomCardCategories();

        private readonly Dictionary<string, global::CardCategory> categories = new Dictionary<string, global::CardCategory>();

        // The category of that name, made the first time it is asked for; the same object every time after.
        public global::CardCategory CardCategory(string categoryName)
        {
            if (!categories.TryGetValue(categoryName, out global::CardCategory category))
            {
                category = ScriptableObject.CreateInstance<global::CardCategory>();
                category.name = categoryName;
                categories[categoryName] = category;
            }
            return category;
        }
    }
}
