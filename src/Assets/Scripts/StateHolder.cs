using System;
using System.Collections.Generic;

/// <summary> Records keyed by id: the list is what is saved, the dictionary is rebuilt from it. </summary>
[Serializable]
public class StateHolder<T> where T : BaseIdClass
{
    public List<T> list;

    private Dictionary<int, T> _dict;
    private List<T> _dictList;

    public StateHolder(List<T> list)
    {
        this.list = list;
    }

    public Dictionary<int, T> dict
    {
        get
        {
            // built again when the list was replaced (loaded from a save, reordered)
            if (_dict == null || _dictList != list)
            {
                _dict = new Dictionary<int, T>();
                foreach (T item in list)
                    _dict[item.id] = item;
                _dictList = list;
            }
            return _dict;
        }
    }

    public void add(T item)
    {
        if (item.id == 0)
        {
            int maxId = 0;
            foreach (T existing in list)
                maxId = Math.Max(maxId, existing.id);
            item.id = maxId + 1;
        }

        list.Add(item);
        dict[item.id] = item;
    }

    public void delete(T item)
    {
        list.Remove(item);
        dict.Remove(item.id);
    }

    public void deleteById(int id)
    {
        T item;
        if (dict.TryGetValue(id, out item))
            delete(item);
    }
}
