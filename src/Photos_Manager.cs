/*
 * Keeps a timeline of posts in a scroll view, and lets the user pick, crop and upload a photo with
 * a description. Posts are fetched one request at a time: FirstPost asks for the newest one, and
 * each callback adds a prefab panel and calls checkForNewPosts. That method chains NextPost, keyed
 * on the last panel's id, until updatesInARow posts have arrived. Update then fetches another
 * batch when the view nears its bottom, throttled by timeOut and blocked while loadingContent or
 * lastMessage is set. Photos go from the picker through CropRoutine to endConversion, which stores
 * a base64 JPG for uploadPost. A successful upload awards points and rebuilds the page through
 * UpdatePage.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

public class Photos_Manager : MonoBehaviour
{
    [Header("Posts")]
    public Transform parent;
    public ScrollRect scrollView;
    public int nextID;
    public int updatesInARow;
    public GameObject postPrefab;
    public Transform prefabsParent;

    [HideInInspector]
    public int actualIndex;

    /// <summary>
    /// Only written into the panels' ids by the fetch chain; Update never reads this value.
    /// </summary>
    public int loadMoreContentAmount = 10;
    /// <summary>
    /// Update divides this value by the number of children under parent. For example, 1 with 20
    /// children means a new batch starts once the view is below 0.05 of its scroll range.
    /// </summary>
    public float loadMoreContentWhenLeft = 1;
    public bool autoloadMoreContent = true;

    public System.Collections.Generic.List<LitJson.JsonData> posts = new System.Collections.Generic.List<LitJson.JsonData>();
    public System.Collections.Generic.List<Timeline_Content> timeline_contents = new System.Collections.Generic.List<Timeline_Content>();

    [Header("Photo Upload")]
    public PhotoPickerManager photoPicker_Android_IOS;
    public Image postImage;

    [HideInInspector]
    public Texture2D selectedTexture;

    [HideInInspector]
    // Captured texture encoded in bytesstring
    private string myTextureBytesEncodedAsBase64 = null;

    public GameObject loadPhotoError;
    public GameObject uploadPostError;
    public GameObject uploadPostSucess;
    public GameObject uploadPostPanel;

    public TMPro.TMP_InputField postField;

    public User_Info user_info;

    public ImageCropperDemo cropper;

    private void Awake()
    {   
        user_info = FindObjectOfType<User_Info>();
        // A normalized vertical position of 1 is the top of the ScrollRect, so the timeline opens
        // at the newest post.
        scrollView.verticalNormalizedPosition = 1;
    }

    public static IEnumerator UploadPostOnTimeline_Routine (Texture2D loadedImage, string description)
    {
        yield return null;
    }

    /// <summary>
    /// True while a fetch chain is running. Update will not start a new batch until
    /// checkForNewPosts or an error path sets it back to false.
    /// </summary>
    public bool loadingContent;
    public bool timeOut;
    public float refreshRate;
    /// <summary>
    /// Each time the object is enabled, the timeline is cleared and reloaded from the newest post.
    /// </summary>
    void OnEnable ()
    {
        loadingContent = true;
        UpdatePage();
    }

    public bool lastMessage = false;

    public void UpdatePage ()
    {
        lastMessage = false;
        loadingContent = true;
        // This stops any request still in flight, so a late callback cannot add a post to the list
        // after it has been cleared. It also stops a running CropRoutine.
        StopAllCoroutines();
        actualIndex = 0;
        foreach(Timeline_Content wasteContent in timeline_contents)
        {
            // Destroyed Unity objects compare equal to null, so entries whose objects are already
            // gone are skipped.
            if(wasteContent != null)
                Destroy(wasteContent.Panel);
        }
        timeline_contents.Clear();

        FirstPost();
    }

    //Firsts posts approach
    public void FirstPost ()
    {
        // The form is empty, and the reply is handed to populateFields as the JSON of a single
        // post.
        WWWForm form = new WWWForm();

        StartCoroutine(PelveTro.API.Sender.getJsonRoutine(FirstPostCallback, PelveTro.API.Enviroment.param_photosGet, form, false));
    }

    public void FirstPostCallback (string jsonCallback)
    {
        if(PelveTro.API.Sender.DebugMode == true)
        {
            Debug.Log(jsonCallback);
        }
        // Only a reply that is false means there is no post.
        if(jsonCallback.Trim() != "false")
        {
            try
            {
                GameObject post = Instantiate(postPrefab, prefabsParent, false);
                timeline_contents.Add(post.GetComponent<Timeline_Content>());
                post.GetComponent<Timeline_Content>().populateFields(jsonCallback);

                checkForNewPosts();
            }
            catch(System.Exception)
            {
                if(PelveTro.API.Sender.DebugMode == true)
                {
                    Debug.Log("Error loading first post!");
                }
                // Setting actualIndex to updatesInARow makes the next checkForNewPosts call end
                // its chain at once.
                actualIndex = updatesInARow;
                loadingContent = false;
            }
        }
        else
        {
            if(PelveTro.API.Sender.DebugMode == true)
            {
                Debug.Log("No posts to update!");
            }
            actualIndex = updatesInARow;
        }
    }

    //Next Posts approach
    public void NextPost ()
    {
       
        try
        {
            WWWForm form = new WWWForm();
            // On an empty list, the index Count - 1 is -1 and throws. The catch then ends the
            // load.
            form.AddField("id",timeline_contents[timeline_contents.Count -1].id);

            StartCoroutine(PelveTro.API.Sender.getJsonRoutine(NextPostCallback, PelveTro.API.Enviroment.param_photosGetPrevious, form, false));
           
        }
        catch (System.Exception)
        {
            if(PelveTro.API.Sender.DebugMode == true)
            {
                Debug.Log("End of updates!");
            }
            actualIndex = updatesInARow;
            loadingContent = false;
        }
    }

    public void NextPostCallback (string jsonCallback)
    {
        // Any reply other than exactly false is treated as post JSON.
        if(jsonCallback.Trim() == "false")
        {
            // This blocks further loads from Update until UpdatePage clears it.
            lastMessage = true;
            //No more updates for the day
        }
        else
        {
            
            try
            {
                GameObject post = Instantiate(postPrefab, prefabsParent, false);         
                timeline_contents.Add(post.GetComponent<Timeline_Content>());
                post.GetComponent<Timeline_Content>().populateFields(jsonCallback);
                checkForNewPosts();
            }
            catch(System.Exception)
            {
                if(PelveTro.API.Sender.DebugMode == true)
                {
                    Debug.Log("Error loading other post!");
                }
                actualIndex = updatesInARow;
                loadingContent = false;
            }
        }
    }

    /// <summary>
    /// Counts the posts in the current batch. With updatesInARow = 5, the first post makes
    /// actualIndex 1, and NextPost runs until the fifth callback makes it 5. The counter then
    /// resets to 0 and Update may load again.
    /// </summary>
    void checkForNewPosts ()
    {
        actualIndex++;
        if(actualIndex < updatesInARow)
        {
            NextPost();
        }
        else
        {
            actualIndex = 0;
            loadingContent = false;
        }

    }

    //------------------------------------------//

  

    public void uploadPost ()
    {
      
        // An empty description sends nothing. A photo must already have gone through CropRoutine
        // and endConversion, because selectedTexture and the base64 string are read here.
        if(postField.text.Length > 0)
        {
            
            WWWForm form = new WWWForm();
            form.AddField("idUser", user_info.Id);

            // These are the size of the cropped copy made in CropRoutine, not of the picked image.
            form.AddField("maxWidth",selectedTexture.width);
            form.AddField("maxHeight" , selectedTexture.height);

            form.AddField("image", myTextureBytesEncodedAsBase64);

            form.AddField("description", postField.text);

            StartCoroutine(PelveTro.API.Sender.getJsonRoutine(uploadPostCallback, PelveTro.API.Enviroment.param_photosAdd, form, false));
        }
    }

    public void uploadPostCallback (string jsonCallback)
    {
        // A substring check, so any reply containing true counts as success.
        if(jsonCallback.Contains("true"))
        {
            loadPhotoError.SetActive(false);
            uploadPostError.SetActive(false);
            uploadPostSucess.SetActive(true);
            uploadPostPanel.SetActive(false);

            AddTimelinePoints();
        }
        else
        {
            loadPhotoError.SetActive(false);
            uploadPostError.SetActive(true);
            uploadPostSucess.SetActive(false);
            uploadPostPanel.SetActive(false);
        }
    }
    //-------------------------------------------//
    public void AddTimelinePoints ()
    {
        // With zero points there is no ranking call, and the page is rebuilt at once; either way a
        // successful upload ends in UpdatePage.
        if(user_info.TimelinePostPoints != 0)
        {
            WWWForm form = new WWWForm();
            form.AddField("idUser",user_info.Id);
            form.AddField("source","timeline");
            form.AddField("points",user_info.TimelinePostPoints);
    
            StartCoroutine(PelveTro.API.Sender.getJsonRoutine(AddTimelinePointsCallBack, PelveTro.API.Enviroment.param_RankingAdd, form, false));
        }
        else 
        {
            UpdatePage();
        }
    }

    public void AddTimelinePointsCallBack (string jsonCallback)
    {
        if(jsonCallback.Contains("null") || jsonCallback.Contains("error") || jsonCallback.Contains("false"))
        {
            Debug.Break();
        }
        else 
        {
            Debug.Log("pontos adicionados!");
            UpdatePage();
        }
    }

    //-------------------------------------------//


    public void LoadPhoto ()
    {
        photoPicker_Android_IOS.GetPhoto(convertImage);
    }

    public void convertImage (string filename, Texture2D tex)
    {
        StartCoroutine(CropRoutine(filename, tex));

    }

    public IEnumerator CropRoutine (string filename, Texture2D tex)
    {
        cropper = GetComponent<ImageCropperDemo>();
        // Clearing texCropped first means the loop below waits for this crop, not for the result
        // left from the previous one.
        cropper.texCropped = null;
        cropper.tex2Crop = tex;
        cropper.Crop();

        // Polls once per frame until the cropper sets texCropped. There is no timeout.
        while(cropper.texCropped == null)
        {
            yield return null;
        }

        // Copies the cropped pixels into a new ARGB32 texture without mipmaps; uploadPost reads
        // its width and height.
        selectedTexture = new Texture2D(cropper.texCropped.width, cropper.texCropped.height, TextureFormat.ARGB32, false);
        selectedTexture.SetPixels(0, 0, cropper.texCropped.width, cropper.texCropped.height, cropper.texCropped.GetPixels());
        selectedTexture.Apply();

        endConversion(filename, cropper.texCropped);
    }

    public void endConversion (string filename, Texture2D tex)
    {
        try
        {    
            byte[] bytesToEncode = null;
            postImage.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
             // The format is chosen by a substring of the file name. A name with neither jpg/jpeg
             // nor png leaves bytesToEncode null, which shows the load-error panel.
             if(filename.Contains("jpg")|| filename.Contains("JPG") || filename.Contains("jpeg") || filename.Contains("JPEG"))
            {
                // A quality of 30 on Unity's 1 to 100 scale.
                bytesToEncode = tex.EncodeToJPG(30);
            }
            else if(filename.Contains("png") || filename.Contains("PNG"))
            {
                bytesToEncode = tex.EncodeToJPG(30);
            }
            // Only a successful encode opens the upload panel, so uploadPost later reads a base64
            // string from this photo.
            if(bytesToEncode != null)
            { 
                myTextureBytesEncodedAsBase64 = System.Convert.ToBase64String(bytesToEncode);
                
                loadPhotoError.SetActive(false);
                uploadPostError.SetActive(false);
                uploadPostSucess.SetActive(false);
                uploadPostPanel.SetActive(true);
                
            }
            else
            {
                loadPhotoError.SetActive(true);
                uploadPostError.SetActive(false);
                uploadPostSucess.SetActive(false);
                uploadPostPanel.SetActive(false);
            }
            print("passou");
        }
        catch(System.Exception exc) 
        {
            if(PelveTro.API.Sender.DebugMode == true)
            {
                Debug.Log("Hello");
            }
            loadPhotoError.SetActive(true);
            // The exception message is written into the error panel's text so it shows on screen.
            loadPhotoError.GetComponent<TMPro.TextMeshProUGUI>().text = "NEM PASSOU NA ROTINA! -> "+exc.Message;
            uploadPostError.SetActive(false);
            uploadPostSucess.SetActive(false);
            uploadPostPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Reads images from a fixed local folder. Only the first file whose name contains an image
    /// extension and not meta is loaded.
    /// </summary>
    public IEnumerator LoadPhotoRoutine_windows ()
    {
        string path = "C:\\Users\\dev\\Desktop\\Images";
        path= path.Replace (@"\", @"\");
       if (System.IO.Directory.Exists(path))
        {

            System.IO.DirectoryInfo info = new System.IO.DirectoryInfo(path);
            System.IO.FileInfo[] fileInfo = info.GetFiles();
            foreach( System.IO.FileInfo file in fileInfo)
            {
                if(file.Name.Contains("jpg") || file.Name.Contains("png") || file.Name.Contains("PNG") || file.Name.Contains("JPG") || file.Name.Contains("jpeg") || file.Name.Contains("JPEG"))
                {
                    if(!file.Name.Contains("meta"))
                    {
                        WWW www = null;
                        if(Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer)
                        {
                             www  = new WWW("file://"+path+@"\"+file.Name);
                        }
                        else
                        {
                             www  = new WWW("file://"+path+@""+file.Name);
                        }
                        // Suspends the coroutine until WWW finishes reading the local file.
                        yield return www;
                        if (www.error != null) 
                        {
                            //ERRO
                            loadPhotoError.SetActive(true);
                        }
                        else
                        {
                            convertImage(file.Name, www.texture);
                        }
                        // Ends the routine after the first matching file, whether or not it
                        // loaded.
                        yield break;
                    }
                }
            }
        }
        else
        {
            if(PelveTro.API.Sender.DebugMode == true)
            {
                Debug.Log("diretório inexistente");
            }
        }
    }
    
    public void LoadMoreContent ()
    {
        print("carregando");
        NextPost();
    }

    private void Update()
    {
        // All five conditions must hold. The auto-load flag is on, the view is below the
        // threshold, no chain is running, the refresh timeout has passed, and the server has not
        // yet answered false.
        if(autoloadMoreContent && scrollView.verticalNormalizedPosition < loadMoreContentWhenLeft/parent.childCount && loadingContent == false && timeOut == false && lastMessage == false)
        {
            print("Hora de carregar mais");
            loadingContent = true;
            // Set together with the Invoke below, so at most one batch starts per refreshRate
            // seconds.
            timeOut = true;
            LoadMoreContent();
            // Invoke finds the method by name, so renaming RefreshTimeout breaks this call without
            // a compile error.
            Invoke("RefreshTimeout", refreshRate);
        }
    }

    private void RefreshTimeout ()
    {
        timeOut = false;
    }
}
