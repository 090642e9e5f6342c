// Stand-in for RNGNeeds, the weighted-pick library: a list of items, each with its probability.
using System.Collections.Generic;

namespace RNGNeeds;

public class ProbabilityList<T>
{
    private readonly List<(T Value, float Probability)> _items = new();

    public IReadOnlyList<(T Value, float Probability)> Items => _items;

    public void AddItem(T value, float probability) => _items.Add((value, probability));
}
