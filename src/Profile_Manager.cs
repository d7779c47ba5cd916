/*
 * Shows the signed-in user's name and profile photo, and replaces that photo. A picked image is
 * encoded as base64 JPG or PNG by convertImage, sent by UploadPhoto, and on success FindUser
 * fetches the user record again to refresh the shared User_Info. After that the ranking endpoint
 * is asked to award profile points. The load and upload buttons swap visibility so that uploading
 * is offered only after a photo has been encoded. Logout wipes stored preferences and returns to
 * the login panel.
 */
using System.Collections;
using System.Collections.Generic;

using LitJson;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Profile_Manager : MonoBehaviour
{  
    public Image profileImage;
    [HideInInspector]
    public Texture2D selectedTexture;

    /// <summary>
    /// Set only by convertImage. It stays null until a photo has been encoded.
    /// </summary>
    [HideInInspector]
    // Captured texture encoded in bytesstring
    private string myTextureBytesEncodedAsBase64 = null;

    public TextMeshProUGUI FirstName;
    public TextMeshProUGUI LastName;

    public GameObject LoadPhoto_Button;
    public GameObject UploadPhoto_Button;

    public GameObject Load_Photo_error;
    public GameObject Upload_Photo_error;
    public GameObject Upload_Photo_sucess;

    public PhotoPickerManager photoPicker_Android_IOS;

    private User_Info user_info;

    private void Awake()
    {
        user_info = FindObjectOfType<User_Info>();
        
    }
    
    void OnEnable ()
    {
        // Name texts are refreshed from the shared User_Info each time the panel is shown.
        FirstName.text = user_info.Name;
        LastName.text = user_info.Surname;
        if(user_info.imageLink != string.Empty && profileImage.sprite == user_info.noPhoto || profileImage.sprite != user_info.imageSprite)
        {
            profileImage.sprite = user_info.imageSprite;
        }
    }
   
    public void Logout()
    {
        // DeleteAll erases every PlayerPrefs key the app has stored, not only the login data.
        PlayerPrefs.DeleteAll();
        user_info.ClearFields();
        StartCoroutine(Interaction_Manager.changePanelWithAnim("Login"));
        user_info.slider.SetActive(false);
    }

    //Upload----------------------------//

    public void UploadPhoto ()
    {
        WWWForm form = new WWWForm();
        form.AddField("id",user_info.Id);
        // Sends whatever convertImage last encoded. UploadPhoto_Button is only shown after an
        // encode succeeds.
        form.AddField("photo" , myTextureBytesEncodedAsBase64);

        StartCoroutine(PelveTro.API.Sender.getJsonRoutine(UploadPhotoCallback, PelveTro.API.Enviroment.param_userChange, form, false));
    }

    public void UploadPhotoCallback (string jsonCallback)
    {
        if(PelveTro.API.Sender.DebugMode == true)
        {
            Debug.Log(jsonCallback);
        }
        // A substring check, so any reply containing true starts the re-fetch of the user record.
        if(jsonCallback.Contains("true"))
        {
            FindUser ();
        }
        else
        {
            Upload_Photo_error.SetActive(true);
            //ERRO AO ENVIAR A FOTO
        }
    }

    //-----------------------------------//

    public void FindUser ()
    {        
        WWWForm form = new WWWForm();
        form.AddField("id", user_info.Id);
       
        StartCoroutine(PelveTro.API.Sender.getJsonRoutine(FindUserCallback, PelveTro.API.Enviroment.param_userGet, form, false));

    }

    public void FindUserCallback(string jsonCallback)
    {   
        if(PelveTro.API.Sender.DebugMode == true)
        {
            Debug.Log(jsonCallback);
        }
        // This exact server text is checked before the reply is parsed as user data.
        if(jsonCallback.Contains("User not found."))
        {
            Upload_Photo_error.SetActive(true);
        }
        else if(user_info.saveUserInfo(jsonCallback))
        {
            // Points are requested before the panels are updated. The ranking reply arrives later
            // and only logs or breaks.
            AddProfilePoints();
            Upload_Photo_sucess.SetActive(true);
            Load_Photo_error.SetActive(false);
            Upload_Photo_error.SetActive(false);
            LoadPhoto_Button.SetActive(true);
            UploadPhoto_Button.SetActive(false);
            user_info.saveUserInfo(jsonCallback);
        }
        else
        {
            Upload_Photo_sucess.SetActive(false);
            Load_Photo_error.SetActive(false);
            Upload_Photo_error.SetActive(true);
            LoadPhoto_Button.SetActive(true);
            UploadPhoto_Button.SetActive(false);
        }
        
    }

    //-------------------------------------------//
    public void AddProfilePoints ()
    {
        // A value of zero sends nothing and ends the flow here.
        if(user_info.ProfilePhotoUploadPoints != 0)
        {
            WWWForm form = new WWWForm();
            form.AddField("idUser",user_info.Id);
            form.AddField("source","profile");
            form.AddField("points",user_info.ProfilePhotoUploadPoints);
    
            StartCoroutine(PelveTro.API.Sender.getJsonRoutine(AddProfilePointsCallBack, PelveTro.API.Enviroment.param_RankingAdd, form, false));
        }
    }

    public void AddProfilePointsCallBack (string jsonCallback)
    {
        if(jsonCallback.Contains("null") || jsonCallback.Contains("error") || jsonCallback.Contains("false"))
        {
            Debug.Break();
        }
        else 
        {
            Debug.Log("pontos adicionados!");
        }
    }

    //-------------------------------------------//


    public void convertImage (string filename, Texture2D tex)
    {
        // Unlike the timeline upload, the image is not cropped, and a PNG name keeps PNG encoding.
        try
        {
            selectedTexture = tex;     
            byte[] bytesToEncode = null;
            // The preview updates before encoding, so it changes even when the format check below
            // fails.
            profileImage.sprite = Sprite.Create(selectedTexture, new Rect(0, 0, selectedTexture.width, selectedTexture.height), new Vector2(0.5f, 0.5f));
            if(filename.Contains("jpg")|| filename.Contains("JPG") || filename.Contains("jpeg") || filename.Contains("JPEG"))
            {
                bytesToEncode = selectedTexture.EncodeToJPG();
            }
            else if(filename.Contains("png") || filename.Contains("PNG"))
            {
                bytesToEncode = selectedTexture.EncodeToPNG();
            }
            // On success the load button hides and the upload button shows, so UploadPhoto can
            // only follow a successful encode.
            if(bytesToEncode != null)
            {
                myTextureBytesEncodedAsBase64 = System.Convert.ToBase64String(bytesToEncode);
              
                Upload_Photo_sucess.SetActive(false);
                Load_Photo_error.SetActive(false);
                Upload_Photo_error.SetActive(false);
                LoadPhoto_Button.SetActive(false);
                UploadPhoto_Button.SetActive(true);
            }
            else
            {
                Upload_Photo_sucess.SetActive(false);
                Load_Photo_error.SetActive(true);
                Upload_Photo_error.SetActive(false);
                LoadPhoto_Button.SetActive(true);
                UploadPhoto_Button.SetActive(false);
            }
        }
        catch(System.Exception) 
        {

           // Any exception shows both error panels and restores the load button.
           Upload_Photo_sucess.SetActive(false);
           Load_Photo_error.SetActive(true);
           Upload_Photo_error.SetActive(true);
           LoadPhoto_Button.SetActive(true);
           UploadPhoto_Button.SetActive(false);
        }
    }

    public void LoadPhoto ()
    {
        photoPicker_Android_IOS.GetPhoto(convertImage);
        
    }

    /// <summary>
    /// Reads images from a fixed local folder. It loads only the first file whose name contains an
    /// image extension and not meta, then stops.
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
                        yield return www;
                        if (www.error != null) 
                        {
                            //ERRO
                            Load_Photo_error.SetActive(true);
                        }
                        else
                        {
                            convertImage(file.Name, www.texture);
                        }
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
}
