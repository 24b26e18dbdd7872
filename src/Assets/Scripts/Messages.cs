using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The messages panel: every message of the level with its time; a message about a crashed train has a button
// that makes that train the target. A new message lights the panel's lamp until the panel is opened.
// Content: Canvas/Panel_Messages/Scroll View/Viewport/Content, its first child is the line template (a Text and a Button).
public class Messages : MonoBehaviour
{
    public static Messages MES;
    public List<Message_with_actions> messages = new List<Message_with_actions>();
    public RectTransform content;
    public GameObject message_template;
    public Color info_color = new Color(1f, 1f, 1f);
    public Color warning_color = new Color(1f, 0.35f, 0.2f);

    List<GameObject> lines = new List<GameObject>();

    void Awake()
    {
        MES = this;
        if (content == null)
        {
            content = GameObject.Find("Canvas").transform.Find("Panel_Messages/Scroll View/Viewport/Content").GetComponent<RectTransform>();
        }
        if (message_template == null)
        {
            message_template = content.GetChild(0).gameObject;
        }
        message_template.SetActive(false);
    }

    public void add_message(Message_with_actions message)
    {
        messages.Add(message);
        if (!controls.CTRL.messagesPanel.activeSelf)
        {
            controls.CTRL.messages_status_lamp_color.a = 1f;
            controls.CTRL.messages_lamp.color = controls.CTRL.messages_status_lamp_color;
        }
    }

    public void generate_messages()
    {
        controls.CTRL.messages_status_lamp_color.a = 0f;
        controls.CTRL.messages_lamp.color = controls.CTRL.messages_status_lamp_color;
        clear_lines();
        float line_height = message_template.GetComponent<RectTransform>().sizeDelta.y;
        for (int i = 0; i < messages.Count; i++)
        {
            Message_with_actions message = messages[i];
            GameObject line = Instantiate(message_template, content) as GameObject;
            line.name = "Message_" + i;
            line.SetActive(true);
            line.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -i * line_height);
            Text text = line.GetComponentInChildren<Text>();
            text.text = message.time + "  " + message.text;
            text.color = message.type == 1 ? warning_color : info_color;
            Button button = line.GetComponentInChildren<Button>(true);
            button.gameObject.SetActive(message.tc != null);
            if (message.tc != null)
            {
                button.onClick.AddListener(() => controls.CTRL.set_target_to_collided_train_and_show(message.tc));
            }
            lines.Add(line);
        }
        content.sizeDelta = new Vector2(content.sizeDelta.x, messages.Count * line_height);
    }

    // the newest message is at the bottom: scroll there once the lines are built
    public void move_down_invoke()
    {
        Invoke("move_down", 0f);
    }

    void move_down()
    {
        float view_height = ((RectTransform)content.parent).rect.height;
        content.anchoredPosition = new Vector2(content.anchoredPosition.x, Mathf.Max(0f, content.sizeDelta.y - view_height));
    }

    void clear_lines()
    {
        for (int i = 0; i < lines.Count; i++)
        {
            Destroy(lines[i]);
        }
        lines.Clear();
    }

    // a restarted level keeps only the messages that cannot be deleted
    public void restart()
    {
        messages.RemoveAll(m => m.deletable);
        clear_lines();
    }
}
