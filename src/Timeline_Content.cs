/*
 * Fills one timeline post item from its JSON. populateFields reads the poster's name, surname and
 * photo link from the user object, and the photo id, shot time, description and image link from
 * the photo object. It then starts two coroutines that download the post image and the profile
 * image and turn them into sprites. Any missing key marks the item for destruction, and so does a
 * post image that cannot become a sprite. OnDestroy destroys the two downloaded textures along
 * with the item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using LitJson;
using PelveTro.API;
using UnityEngine.UI;

public class Timeline_Content : MonoBehaviour
{
    public GameObject Panel;

    public Image postPhoto;
    public Image userphoto;

    public TextMeshProUGUI Name;
    public TextMeshProUGUI Time;
    public TextMeshProUGUI Post;

    public string photoLink;
    public Texture2D photoTex;

    public string profilePhotoLink;
    public Texture2D profilePhotoTex;

    public int id;
    /// <summary>
    /// Keeps the raw JSON exactly as it was received.
    /// </summary>
    public string json;

    public void populateFields(string newJson)
    {
        json = newJson;
        JsonData jsonData = JsonMapper.ToObject(json);
        if (playerPrefsJson.JsonDataContainsKey(jsonData, "user"))
        {
            if (playerPrefsJson.JsonDataContainsKey(jsonData["user"], "name"))
            {
                Name.text = (string)jsonData["user"]["name"];
            }
            else
            {
                // Unity applies Destroy at the end of the frame, so parsing continues and both
                // download coroutines are still started.
                Destroy(gameObject);
            }
            if (playerPrefsJson.JsonDataContainsKey(jsonData["user"], "surname"))
            {
                Name.text += " " + (string)jsonData["user"]["surname"];
                // Upper-cases the joined name, e.g. name "x" and surname "y" give "X Y".
                Name.text = Name.text.ToUpper();
            }
            else
            {
                Destroy(gameObject);
            }
            if (playerPrefsJson.JsonDataContainsKey(jsonData["user"], "photo"))
            {
                profilePhotoLink = (string)jsonData["user"]["photo"];
            }
            else
            {
                Destroy(gameObject);
            }
        }
        else
        {
            Destroy(gameObject);
        }
        if (playerPrefsJson.JsonDataContainsKey(jsonData, "photo"))
        {
            if (playerPrefsJson.JsonDataContainsKey(jsonData["photo"], "id"))
            {
                id = (int)jsonData["photo"]["id"];
            }
            else
            {
                Destroy(gameObject);
            }
            if (playerPrefsJson.JsonDataContainsKey(jsonData["photo"], "shotTime"))
            {
                try
                {
                    string value = (string)jsonData["photo"]["shotTime"];
                    DateTime dt = DateTime.Parse(value);
                    // The parsed time is labelled UTC without shifting it and then converted to
                    // device time; e.g. a shotTime of 12:00 shows as 09:00 on a device at UTC-3.
                    DateTime universalDateTime = DateTime.SpecifyKind(dt, DateTimeKind.Utc);
                    DateTime local = universalDateTime.ToLocalTime();

                    string dateFormat = local.ToString("dd/MM - HH:mm");
                    
                    Time.text = dateFormat;
                }
                catch(Exception e)
                {
                    Debug.Log(e.Message);
                }
            }
            else
            {
                Destroy(gameObject);
            }
            if (playerPrefsJson.JsonDataContainsKey(jsonData["photo"], "description"))
            {
                Post.text = (string)jsonData["photo"]["description"];
            }
            else
            {
                Destroy(gameObject);
            }
            if (playerPrefsJson.JsonDataContainsKey(jsonData["photo"], "image"))
            {
                photoLink = (string)jsonData["photo"]["image"];
            }
            else
            {
                Destroy(gameObject);
            }
        }
        else
        {
            Destroy(gameObject);
        }
        StartCoroutine(loadPic_Routine());
        StartCoroutine(loadProfilePic_Routine());
    }

    public IEnumerator loadPic_Routine()
    {
        // Skips the download when no link is set.
        if (photoLink != string.Empty)
        {
            WWW www = new WWW(photoLink);
            yield return www;
            // The texture is read before Dispose releases the request.
            photoTex = www.texture;
            www.Dispose();
            try
            {
                // The sprite covers the whole texture with a centred pivot; if creating it throws,
                // the item removes itself.
                postPhoto.sprite = Sprite.Create(photoTex, new Rect(0, 0, photoTex.width, photoTex.height), new Vector2(.5f, .5f));
            }
            catch(Exception)
            {
                if (Sender.DebugMode)
                {
                    Debug.Log("erro ao carregar imagem");
                }
                Destroy(gameObject);
            }
        }
    }
    public IEnumerator loadProfilePic_Routine()
    {
        if (profilePhotoLink != string.Empty)
        {
            WWW www = new WWW(profilePhotoLink);
            yield return www;
            profilePhotoTex = www.texture;
            www.Dispose();
            // Builds the profile sprite the same way as the post image, full texture with a
            // centred pivot.
            userphoto.sprite = Sprite.Create(profilePhotoTex, new Rect(0, 0, profilePhotoTex.width, profilePhotoTex.height), new Vector2(.5f, .5f));
        }
    }

    private void OnDestroy()
    {
        // These textures were created from downloads, so they are destroyed together with the
        // item.
        Destroy(photoTex);
        Destroy(profilePhotoTex);
    }
}
