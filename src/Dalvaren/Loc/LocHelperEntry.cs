/*
 * Holds one localized string, an isNew flag and the sources it came from; the two-argument
 * constructor starts that list with a single source.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Dalvaren.Loc { 

    [Serializable]
    public class LocHelperEntry {

        [SerializeField]
        public string locString;

        [SerializeField]
        public bool isNew;

        [SerializeField]
        public List<SourceInfo> sources = new List<SourceInfo>();

        public LocHelperEntry() { }
        public LocHelperEntry(string locString, SourceInfo sourceInfo)
        {
            this.locString = locString;
            sources.Add(sourceInfo);
        }
    }
}
