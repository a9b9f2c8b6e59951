/*
 * Holds one file's details for the JSON file list; the field names are written as they stand as
 * the JSON keys.
 */
using Newtonsoft.Json;

namespace OSCPoint
{
    class FileInfoObj
    {
        public string name;
        public string fullName;
        public string extension;
        public int length;
        public string lastAccessTime;
        public string lastWriteTime;
        public string creationTime;
        public bool isReadOnly;
    }
}
