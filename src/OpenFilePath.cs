/*
 * Opens the configured file with FileX.Open only when a file exists at that path. A missing file,
 * or a path naming a directory, makes OpenPath return without doing anything.
 */
using UnityEngine;
using System.IO;

public class OpenFilePath : MonoBehaviour {

    [FilePath]
    public string filePath;

    public bool pathValid {
        get {
            return File.Exists(this.filePath);
        }
    }

    public void OpenPath() {
        if (!this.pathValid) {
            return;
        }

        FileX.Open(this.filePath);
    }    

}
