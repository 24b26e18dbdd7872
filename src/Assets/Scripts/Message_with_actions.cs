/*
 * Holds one game message with its type, a timestamp taken from controls.CTRL when it is built,
 * and, for crash messages, the train and collision it refers to.
 */
using UnityEngine;
using UnityEngine.UI;

public class Message_with_actions
{
	public string time;
	public string text;
	public int type;
	public int train_id;
	public TrainCollisionMain tc;
	public bool deletable;

	public Message_with_actions(string maintext, int message_type)
	{
		text = maintext;
		type = message_type;
		// -1 means no train; only the crash constructor sets an id and a collision.
		train_id = -1;
		deletable = true;
		time = controls.CTRL.get_current_time();
	}

	public Message_with_actions(string maintext, int message_type, bool can_be_deleted)
	{
		text = maintext;
		type = message_type;
		train_id = -1;
		deletable = can_be_deleted;
		time = controls.CTRL.get_current_time();
	}

	public Message_with_actions(string maintext, int message_type, int crashed_train_id, TrainCollisionMain traincollision)
	{
		text = maintext;
		type = message_type;
		train_id = crashed_train_id;
		tc = traincollision;
		deletable = true;
		time = controls.CTRL.get_current_time();
	}
}
