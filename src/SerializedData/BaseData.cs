using System;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;
using FullSerializer;

namespace SerializedData {
    public class BaseData {
        public static bool FileExists(string filename){
          return File.Exists(filename);
        }
        /// <summary>
        /// 	Saves the data of this component to a file.
        /// </summary>
        /// <param name="filename"> The filename of the file to save the data to. Can be a relative or absolute path.</param>
        /// <returns> A boolean indicating success or failure. </returns>
        public bool SaveToFile(string filename, Action onComplete = null){
          bool success = false;
          
          fsSerializer serializer = new fsSerializer();
          fsData data;
          // AssertSuccess throws when serialization fails, so nothing is queued.
          serializer.TrySerialize(this.GetType(), this, out data).AssertSuccess();
          
          var jsonString = FullSerializer.fsJsonPrinter.CompressedJson(data);
          jsonString = jsonString.Trim();
          success = AsyncSave(filename, jsonString, GameSettings.Platform.SaveGameFunction, onComplete);
          
          return success;
        }
        /// <summary>
        /// Writes to a temp file, verifies it, then swaps it in, so a failed write leaves the last
        /// good file in place.
        /// </summary>
        public static void SaveTextToFile (string path, string text) {
          string systemPath = Path.GetDirectoryName(path);
          if (!Directory.Exists (systemPath)) {
            Directory.CreateDirectory (systemPath);
          }
          
          // If file is corrupted during this process, the last correct file remains there
          string tempFilename = path + ".temp";
          string afterTrashFilename = path + ".trash";
          StreamWriter writer;
          try {
            writer = File.CreateText(tempFilename);
          }
          catch (IOException ex) {
            string error = string.Format("Can't write to '{0}', access denied: {1}", path, ex.Message);
            Debug.LogError(error);
            // Rethrowing with throw ex resets the stack trace to this line.
            throw ex; // We'll skip current frame so the game won't wind up being in wrong state
          }
          writer.WriteLine(text);
          writer.Close();
          
          if (!VerifyFile(tempFilename)) {
            string error = string.Format("Can't write to '{0}', file verification failed, are you out of disk space?", path);
            Debug.LogError(error);
            throw new IOException(error); // We'll skip current frame so the game won't wind up being in wrong state
          }

          // The old file is moved aside instead of deleted, so it is gone only after the new file
          // is in place.
          if (File.Exists (path)) {
            File.Move (path, afterTrashFilename);
          }
          File.Move (tempFilename, path);
          if (File.Exists (afterTrashFilename)) {
            File.Delete (afterTrashFilename);
          }

          Debug.Log("SaveTextToFile() success: " + path);
        }
        /// <summary>
        /// A file counts as valid only if it exists, is not empty and starts like a JSON object
        /// with a quoted key.
        /// </summary>
        public static bool VerifyFile(string path) {
          try {
            if (!File.Exists(path)) {
              return false;
            }
            string text = LoadTextFile(path);
            if (text == null) {
              return false;
            }
            if (text.Length > 0 && VerifyText(text)) {
              return true;
            }
            return false;
          } catch (Exception ex) {
            Debug.LogError("File verification failed for unknown reason: " + ex.Message);
            return false; // Can't read the file
          }
        }
        private static bool VerifyText(string text) {
          // An empty object or a JSON array fails this check, so such data can never be saved
          // through SaveTextToFile.
          return text.StartsWith("{\"");
        }
        public bool AsyncSave (string path, string jsonString, SaveFunction saveFunc, Action onFinished = null) {
          Debug.Log("Beginning Async save to : "+path);
          
          SaveOperation s = new SaveOperation(jsonString, path, saveFunc,this,onFinished);
          ThreadQueuer.Instance.Save(s);
          return true;
        }
        
        /// <summary>
        ///     (Improved version of DeleteFile. Works in new platforms, so go ahead and use this.) Deletes the file from the game's persistent data folder
        /// </summary> 
        public static void Delete(string filename) {
          GameSettings.Platform.DeleteGameFunction(filename);
        }
        
        public static void DeleteFile(string filename) {
          try {
            File.Delete(filename);
            Debug.Log("DELETED "+filename);
          } catch {
            Debug.Log("Tried to delete file but it doesn't exist: "+filename);
          }
        }
        
        /// <summary>
        /// 	Creates an object of the given type from a JSON string.
        /// </summary>
        /// <param name="json"> The JSON text to read the data from.</param>
        /// <returns> An object of the given type containing the data read from the JSON </returns>
        public static T Load<T> (string json) {
            json = json.Trim();
            fsData data;
            try {
                data = fsJsonParser.Parse(json);
            }
            catch( Exception e ) {
                Debug.LogError("Couldn't parse json: '"+json+"'");
                throw e;
            }

            try {
              // step 2: convert that into our actual object model
              fsSerializer serializer = new fsSerializer();
              object deserialized = null;
              serializer.TryDeserialize( data, typeof(T), ref deserialized ).AssertSuccess( );
              return (T)deserialized;
            }
            catch (System.Exception e) {
              // Reflection wraps constructor and setter errors, so the innermost error is the one
              // that gets logged.
              while(e.Message.ToLower().StartsWith("exception has been thrown by the target of an invocation.")) {
                e = e.InnerException;
              }
              Debug.LogError("Couldn't make JSON object: "+e.Message);
              var message = e.Message;
              if(message.ToLower().StartsWith("invalid character")){
                // Takes the last character of the message as the bad character; Convert.ToByte
                // throws if it is above 255.
                var bytes = System.Convert.ToByte(message[message.Length-1]);
                Debug.LogError("Character hex: "+bytes.ToString("x"));
              }
              throw e;
            }
        }

        public static T LoadFromFile<T>(string filename) {
          Debug.LogFormat("LoadFromFile type: <{0}> filename: '{1}'",typeof(T),filename);
          string output = null;
          // A null result means nothing was loaded and gives default(T), which is null for class
          // types.
          output = GameSettings.Platform.LoadGameFunction(filename);
          if(output != null) {
            return Load<T>(output);
          }
          return default(T);
        }

        public static string LoadTextFile(string path){
          if(File.Exists(path)){
            StreamReader reader = new StreamReader(path);
            string text = reader.ReadToEnd();
            reader.Close();
            return text;
          } else {
            Debug.LogWarning("Couldn't load data (file not found): "+path);
          }
          return null;
        }
        
        public static void SaveTextureToFile(Texture2D tex, string saveAs){
          byte[] bytes  = tex.EncodeToPNG();
          // Writes under the legacy save path; FileMode.Create overwrites any existing image.
          FileStream fs = File.Open(PlatformInterface.GetLegacySavePath()+saveAs, FileMode.Create);
          fs.Write(bytes, 0, bytes.Length);
          fs.Close();
        }
        public static Texture2D LoadTextureFromFile(string savedImageName)
        {
          //savedImageName can also use path "directories" like "terrain_layers/image.png"
          Texture2D image = new Texture2D(2, 2);
          
          byte[] bytes = File.ReadAllBytes(PlatformInterface.GetLegacySavePath() + savedImageName);
          image.LoadImage(bytes);
          return image;
        }
        
        public static float LoadFloat(double number){
          return (float) number;
        }
        public static Vector3 LoadVector3(double[] vec){
          return new Vector3((float)vec[0],(float)vec[1],(float)vec[2]);
        }
        public static double[] DumpVector3(Vector3 vec){
          return new double[3] {vec.x,vec.y,vec.z};
        }
        public static Vector2 LoadVector2(double[] vec){
          return new Vector2((float)vec[0],(float)vec[1]);
        }
        public static double[] DumpVector2(Vector2 vec){
          return new double[2] {vec.x,vec.y};
        }
        public static float ConvertFakeFloat(int fakeFloat){
          // Fake floats are hundredths stored as ints, for example 250 becomes 2.5.
          return ((float)fakeFloat)/100f;
        }
        public static Vector3 ConvertFakeVector3(int[] vec){
          return new Vector3((float)vec[0],(float)vec[1],(float)vec[2]);
        }
        public static Vector3 ConvertFakeVector2(int[] vec){
          // A stored X and Z pair becomes a ground point with Y set to 0.
          return new Vector3((float)vec[0],0,(float)vec[1]);
        }
        public static int[] StoreFakeVector2(Vector3 vec){
          return new int[2] {Mathf.RoundToInt(vec.x),Mathf.RoundToInt(vec.z)};
        }
        public static Color ConvertHTMLColor(string HTMLcolor){
          return Utils.FromHTMLColor(HTMLcolor);
        }
        public static string StoreHTMLColor(Color color){
          return Utils.ToHTMLColor(color);
        }
    }

    //class that contains our 'save' job
    public class SaveOperation {
      public string jsonString;
      public string path;
      public SaveFunction saveFunc;
      public System.Action onFinished;
      public BaseData host;// To get the chance to tell the host that we're finished
      /// <summary>
      /// This timeout is not read anywhere in this class.
      /// </summary>
      private const double timeout = 3d;
      public SaveOperation(string jsonString, string path, SaveFunction saveFunc, BaseData host, System.Action onFinished) {
        this.jsonString = jsonString;
        this.path = path;
        this.saveFunc = saveFunc;
        this.onFinished = onFinished;
        this.host = host;
      }
      
      /// <summary>
      /// Errors from the save function are only logged, so the completion callback and SaveFinished
      /// still run after a failed write.
      /// </summary>
      public void doLazySave() {
        try {
          saveFunc.Invoke(path, jsonString); // Actual save to file
        } catch (Exception ex) {
          Debug.LogError("SaveOperation ERROR: " + ex.Message);
        }

        Debug.Log ("Wrote to " + path);
        
        if (onFinished != null) {
          // The callback is queued to the main thread, since Unity objects may only be touched
          // there.
          ThreadQueuer.Instance.QueueMainThreadFunction(onFinished);
        }
        ThreadQueuer.Instance.SaveFinished(this);
      }
        
        
    }

}
