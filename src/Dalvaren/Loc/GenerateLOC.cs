/*
 * Serializable records for localization data: LocData maps string keys to entries and keeps a list
 * of object paths and a version, and SourceInfo holds a kind, type, path and version for one
 * source.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Dalvaren.Loc {
    [Serializable]
    public class SourceInfo
    {
        [SerializeField]
        public SourceKind sourceKind;

        [SerializeField]
        public string type;

        [SerializeField]
        public string path;

        [SerializeField]
        public int version;
    }

    [Serializable]
    public class LocData {

        [SerializeField]
        public Dictionary<string, LocHelperEntry> locDictionary;

        [SerializeField]
        public List<string> objectPaths = new List<string>();

        public int version;
    }
}
