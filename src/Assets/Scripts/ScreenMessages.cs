/*
 * AddScreenMessage queues each message and logs it to the messages panel at once. show_next takes
 * the head of the queue into current, and Update counts its shown time, fades its alpha and moves
 * on when the time runs out. While current is null the text is hidden, so a newly added message
 * appears at once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// Messages shown one after another in the interface text (type 0 information, 1 warning), each for its time;
// every message also goes to the messages panel (Messages). A realtime message runs on while the game is paused.
public class ScreenMessages : MonoBehaviour
{
    public static ScreenMessages SM;
    public Text message_text;
    public Color info_color = new Color(1f, 1f, 1f);
    public Color warning_color = new Color(1f, 0.35f, 0.2f);
    public float fade_time = 0.5f;

    class ScreenMessage
    {
        public string text;
        public int type;
        public float time;
        public bool realtime;
    }

    Queue<ScreenMessage> queue = new Queue<ScreenMessage>();
    ScreenMessage current;
    float shown_time;

    void Awake()
    {
        SM = this;
        if (message_text == null)
        {
            message_text = GetComponent<Text>();
        }
    }

    public void Start()
    {
        // Start is public, so calling it again drops any queued messages and hides the text.
        queue.Clear();
        current = null;
        message_text.text = "";
        message_text.enabled = false;
    }

    public void AddScreenMessage(string message, int type = 0, float time = 5f, bool realtime = false)
    {
        queue.Enqueue(new ScreenMessage { text = message, type = type, time = time, realtime = realtime });
        Messages.MES.add_message(new Message_with_actions(message, type));
        // Start a message at once only when nothing is on screen; otherwise Update reaches it
        // after the earlier ones.
        if (current == null)
        {
            show_next();
        }
    }

    void show_next()
    {
        current = queue.Count > 0 ? queue.Dequeue() : null;
        shown_time = 0f;
        message_text.enabled = current != null;
        message_text.text = current == null ? "" : current.text;
        if (current != null)
        {
            // Setting the full color brings alpha back to 1 after Update lowered it for the
            // previous message.
            message_text.color = current.type == 1 ? warning_color : info_color;
        }
    }

    void Update()
    {
        if (current == null) return;
        shown_time += current.realtime ? Time.unscaledDeltaTime : Time.deltaTime;
        Color color = message_text.color;
        // With time 5 and fade_time 0.5, alpha stays 1 until 4.5 s, is 0.5 at 4.75 s and reaches 0
        // at 5 s.
        color.a = Mathf.Clamp01((current.time - shown_time) / fade_time);
        message_text.color = color;
        if (shown_time >= current.time)
        {
            show_next();
        }
    }
}
