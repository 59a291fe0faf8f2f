using Avalonia.Collections;

namespace R1_Setup
{
    /// <summary>
    /// A dictionary that raises change notifications; Avalonia's AvaloniaDictionary does the work.
    /// </summary>
    public class ObservableDictionary<TKey, TValue> : AvaloniaDictionary<TKey, TValue> where TKey : notnull
    {
    }
}
