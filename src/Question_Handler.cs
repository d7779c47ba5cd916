/*
 * Runs the question-by-question phase of a quiz. StartQuizPhase takes the question list that
 * Quiz_Manager loaded. Each nextQuestion call takes the head of that list, rebuilds the answer
 * objects and switches which of the four panels is visible. getAnswer posts a chosen
 * Answer_Content to the ranking endpoint, and its reply handler calls nextQuestion again. OnEnable
 * resets the panels and the firstQuestion flag, so enabling the object again starts the flow over.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using PelveTro.API;

public class Question_Handler : MonoBehaviour
{
    public User_Info user_info;
    public Quiz_Manager quiz_manager;
    public GameObject AnswerPrefab;
    public TextMeshProUGUI QuestionField;
    public Transform answerParent;

    public GameObject Question_Panel;
    public GameObject Pre_Quiz_Panel;
    public GameObject Next_Question_Panel;
    public GameObject Last_Question_Panel;


    public bool firstQuestion;
    /// <summary>
    /// After StartQuizPhase this holds the same list instance as quiz_manager.questions, so
    /// RemoveAt in nextQuestion also shrinks the manager's list.
    /// </summary>
    public List<Quiz_Manager.Question> questions = new List<Quiz_Manager.Question>();
    public Quiz_Manager.Question actualQuestion = new Quiz_Manager.Question();

    private void Awake()
    {
        user_info = FindObjectOfType<User_Info>();
    }

    private void OnEnable()
    {
        Pre_Quiz_Panel.SetActive(true);
        Question_Panel.SetActive(false);
        Next_Question_Panel.SetActive(false);
        Last_Question_Panel.SetActive(false);
        firstQuestion = true;
    }
    public void StartQuizPhase()
    {
        questions = quiz_manager.questions;
        nextQuestion();
    }


    public void nextQuestion()
    {
        // Removes the previous question's answer objects before new ones are spawned under the
        // same parent.
        foreach(Transform tr in answerParent)
        {
            Destroy(tr.gameObject);
        }
        if (questions.Count > 0)
        {
            // The first question shows the pre-quiz panel and later ones show the next-question
            // panel; this method never shows Question_Panel.
            if (firstQuestion)
            {
                firstQuestion = false;
                Pre_Quiz_Panel.SetActive(true);
                Question_Panel.SetActive(false);
                Next_Question_Panel.SetActive(false);
                Last_Question_Panel.SetActive(false);
            }
            else
            {
                Pre_Quiz_Panel.SetActive(false);
                Question_Panel.SetActive(false);
                Next_Question_Panel.SetActive(true);
                Last_Question_Panel.SetActive(false);
            }
            // Reading index 0 and then removing it makes the list a queue: with three questions,
            // three calls show them in order, and the fourth call reaches the else branch and
            // shows Last_Question_Panel.
            actualQuestion = questions[0];
            questions.RemoveAt(0);
            populateQuestion();
        }
        else
        {
            Pre_Quiz_Panel.SetActive(false);
            Question_Panel.SetActive(false);
            Next_Question_Panel.SetActive(false);
            Last_Question_Panel.SetActive(true);
        }
    }
    public void populateQuestion()
    {
        QuestionField.text = actualQuestion.question;
        foreach(Quiz_Manager.Answer answer in actualQuestion.answers)
        {
            GameObject ins = Instantiate(AnswerPrefab, answerParent, false);
            // Each answer object gets this handler along with its ids, points and text.
            ins.GetComponent<Answer_Content>().populateAnswer(answer.id, answer.idQuiz, answer.points, answer.answer, this);
        }
    }

    public void getAnswer(Answer_Content myAnswer)
    {
        WWWForm wf = new WWWForm();
        wf.AddField("idQuizz", myAnswer.idQuizz);
        wf.AddField("idAnswer", myAnswer.id);
        wf.AddField("idUser", user_info.Id);
        wf.AddField("points", myAnswer.points);

        // The reply goes to getAnswerCallback, so the next question appears only after the server
        // has answered.
        StartCoroutine(Sender.getJsonRoutine(getAnswerCallback, Enviroment.param_RankingAdd, wf, false));
    }

    public void getAnswerCallback(string jsonCallBack)
    {
        if (jsonCallBack.Contains("false") || jsonCallBack.Contains("false"))
        {
            // A reply containing "false" pauses the editor through Debug.Break, but the quiz still
            // advances below.
            Debug.Break();
        }
        nextQuestion();
    }

    public void endPhase()
    {
        StartCoroutine(Interaction_Manager.changePanelWithAnim("Home"));
    }

}
