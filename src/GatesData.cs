/*
 * Puts the gate visuals array into the model under "GatesDataArray" when binding starts.
 */
using org.ElvoMex.Core;
using UnityEngine;

namespace SolreTec.Plinko
{
    public class GatesData : Binder
    {
        public class Data
        {
            public Sprite GateSprite, LabelSprite, WinEffect1, WinEffect2;
            public Material LabelMaterial;
        }

        public Data[] DataArray;

        protected override void BindOnStart() => Model.Set("GatesDataArray", DataArray);
    }
}
