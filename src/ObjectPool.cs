/*
 * Get returns the first pooled item whose object is inactive, or else clones Template under the
 * template's parent, and activates it; deactivating an item frees it again.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SolreTec.Plinko
{
    public class ObjectPool<T> where T : Component
    {
        public T Template;
        private readonly List<T> items = new List<T>();

        public T Get()
        {
            var item = items.FirstOrDefault(x => !x.gameObject.activeSelf);
            if (item == null)
            {
                item = Object.Instantiate(Template, Template.transform.parent);
                items.Add(item);
            }
            item.gameObject.SetActive(true);
            return item;
        }
    }
}
