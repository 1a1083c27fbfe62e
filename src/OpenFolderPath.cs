/*
 * Opens the configured folder with FileX.Open only when a directory exists at that path.
 * Otherwise, including for a path naming a file, OpenPath returns without doing anything.
 */
using UnityEngine;
using System.IO;

public class OpenFolderPath : MonoBehaviour {

    [FolderPath]
    public string folderPath;

    public bool pathValid {
        get {
            return Directory.Exists(this.folderPath);
        }
    }

    public void OpenPath() {
        if (!this.pathValid) {
            return;
        }

        FileX.Open(this.folderPath);
    }    

}
