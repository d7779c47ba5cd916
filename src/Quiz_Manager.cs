/*
 * Loads a quiz by its code and hands it to Question_Handler. GetQuiz posts the typed code to the
 * quiz endpoint for the current user id, and the processing flag allows only one request in
 * flight. GetQuizCallback checks that the reply is a JSON array and parses it with populateQuiz
 * into the questions list. On success it swaps the camera panel for the questions panel and starts
 * the handler; any non-array reply, missing field or exception shows the code-error panel instead.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using PelveTro.API;
using UnityEngine.UI;
using LitJson;

public class Quiz_Manager : MonoBehaviour
{
    public GameObject Quiz_Code_Error;
    public GameObject Quiz_Code_Tip;
    public GameObject Questions_Panel;
    public GameObject Camera_Panel;

    User_Info user_info;
    public Question_Handler question_Handler;

    public TMP_InputField QuizCode;

    /// <summary>
    /// Plain serializable data holders that populateQuiz fills and Question_Handler reads.
    /// </summary>
    [System.Serializable]
    public class Question
    {
        public int id;
        public string code;
        public int dificulty;
        public string question;
        public List<Answer> answers = new List<Answer>();
    }
    [System.Serializable]
    public class Answer
    {
        public int id;
        public int idQuiz;
        public string answer;
        public int points;
    }
    /// <summary>
    /// Cleared and refilled on every load; Question_Handler takes this same list and consumes it.
    /// </summary>
    public List<Question> questions = new List<Question>();

    private void Awake()
    {
        user_info = FindObjectOfType<User_Info>();
    }

    public void OnEnable()
    {
        Quiz_Code_Error.SetActive(false);
        Camera_Panel.SetActive(true);
        Questions_Panel.SetActive(false);
        Quiz_Code_Error.SetActive(false);
        Quiz_Code_Tip.SetActive(true);
    }

    /// <summary>
    /// Set while a request is pending and reset at the end of GetQuizCallback, whatever the
    /// outcome.
    /// </summary>
    public bool processing = false;
    public void GetQuiz()
    {
        if(!processing)
        {
            processing = true;
            WWWForm wf = new WWWForm();
            wf.AddField("code", QuizCode.text);
            // The user id goes in as a path segment, e.g. param_quiz + "/42" for user 42, while
            // the quiz code goes in the form body.
            StartCoroutine(Sender.getJsonRoutine(GetQuizCallback, Enviroment.param_quiz + "/" + user_info.Id.ToString(), wf, false));
        }
    }

    public void GetQuizCallback(string jsonCallback)
    {
        if (Sender.DebugMode)
        {
            Debug.Log(jsonCallback);
        }
        // Catches parse or cast failures thrown from populateQuiz, so the UI lands in the error
        // state and processing is still reset below.
        try
        {
            // Only a reply whose first non-blank character is '[' is treated as a quiz; an object
            // or plain error text goes straight to the error state.
            if (!jsonCallback.TrimStart().StartsWith("["))
            {
                Quiz_Code_Error.SetActive(true);
                Quiz_Code_Tip.SetActive(false);
            
            }
            else if(populateQuiz(jsonCallback))
            {
                Quiz_Code_Error.SetActive(false);
                Quiz_Code_Tip.SetActive(true);
                Camera_Panel.SetActive(false);
                Questions_Panel.SetActive(true);
                question_Handler.StartQuizPhase();
            }
            else
            {
                Quiz_Code_Error.SetActive(true);
                Quiz_Code_Tip.SetActive(false);
            }
        }
        catch(System.Exception)
        {
            Quiz_Code_Error.SetActive(true);
            Quiz_Code_Tip.SetActive(false);
        }
        processing = false;
    }

    /// <summary>
    /// Returns false at the first missing key. The questions built up to that point, including the
    /// partly filled last one, stay in the list.
    /// </summary>
    public bool populateQuiz(string json)
    {
        questions.Clear();
        JsonData data = JsonMapper.ToObject(json);
        
        foreach(JsonData question in data)
        {
            // Every field below is written into the entry just added, so questions.Count - 1 is
            // always the question being parsed.
            questions.Add(new Question());
            if (playerPrefsJson.JsonDataContainsKey(question, "id"))
            {
                // The explicit int cast on JsonData needs an integer value; any other type throws,
                // and GetQuizCallback's catch handles it.
                questions[questions.Count - 1].id = (int)question["id"];
            }
            else
            {
                return false;
            }
            if (playerPrefsJson.JsonDataContainsKey(question, "code"))
            {
                questions[questions.Count - 1].code = (string)question["code"];
            }
            else
            {
                return false;
            }
            if (playerPrefsJson.JsonDataContainsKey(question, "dificulty"))
            {
                questions[questions.Count - 1].dificulty = (int)question["dificulty"];
            }
            else
            {
                return false;
            }
            if (playerPrefsJson.JsonDataContainsKey(question, "question"))
            {
                questions[questions.Count - 1].question = (string)question["question"];
            }
            else
            {
                return false;
            }

            // Answers are read without a key check on "answers" and parsed the same way; the
            // server key idQuizz fills the idQuiz field.
            foreach (JsonData answer in question["answers"])
            {
                questions[questions.Count - 1].answers.Add(new Answer());

                if (playerPrefsJson.JsonDataContainsKey(answer, "answer"))
                {
                    questions[questions.Count - 1].answers[questions[questions.Count - 1].answers.Count - 1].answer = (string)answer["answer"];
                }
                else
                {
                    return false;
                }
                if (playerPrefsJson.JsonDataContainsKey(answer, "id"))
                {
                    questions[questions.Count - 1].answers[questions[questions.Count - 1].answers.Count - 1].id = (int)answer["id"];
                }
                else
                {
                    return false;
                }
                if (playerPrefsJson.JsonDataContainsKey(answer, "idQuizz"))
                {
                    questions[questions.Count - 1].answers[questions[questions.Count - 1].answers.Count - 1].idQuiz = (int)answer["idQuizz"];
                }
                else
                {
                    return false;
                }
                if (playerPrefsJson.JsonDataContainsKey(answer, "points"))
                {
                    questions[questions.Count - 1].answers[questions[questions.Count - 1].answers.Count - 1].points = (int)answer["points"];
                }
                else
                {
                    return false;
                }
            }
        }
        return true;
    }
}
