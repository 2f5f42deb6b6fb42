/*
 * Weighted random choice among loot entries, where each entry's weight is scaled by the
 * multipliers of its types.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class LootObject
{
    public string Name;
    public string Variant;
    public int minQuant = 1;
    public int maxQuant = 2;
    public double weight = 1;
    public string[] types = new string[0];
}

public class LootPool : List<LootObject>
{
    Random rand = new Random();

    // An entry's chance is its weight times the multiplier of each of its types that is given
    public LootObject SelectRandomItem(Dictionary<string, double> typeMultiplier = null)
    {
        typeMultiplier ??= new Dictionary<string, double>();
        double[] chances = this.Select(loot => loot.types.Aggregate(loot.weight, (chance, type) => chance * typeMultiplier.GetValueOrDefault(type, 1))).ToArray();
        // Subtracting chances in order picks entry i with chance chances[i]/sum. With chances 1
        // and 3, a roll of 2.5 leaves 1.5 after the first and goes below zero at the second. An
        // empty pool, or all chances zero, returns null.
        double roll = rand.NextDouble() * chances.Sum();
        for (int i = 0; i < Count; i++)
        {
            roll -= chances[i];
            if (roll < 0) return this[i];
        }
        return null;
    }
}
