// Part of a plain stand-in for the Unity engine, written for this project: the UI controls (Selectable,
// Button, Toggle, ToggleGroup, Slider, Dropdown, InputField) with Unity's value and event rules.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
	{
		bool m_Interactable = true;

		public bool interactable
		{
			get => m_Interactable;
			set => m_Interactable = value;
		}

		public virtual bool IsInteractable() => m_Interactable;

		// What a user's click, drag or typing needs: an active, enabled and interactable control.
		protected bool Usable => IsActive() && IsInteractable();

		public virtual void OnPointerDown(PointerEventData eventData) { }
		public virtual void OnPointerUp(PointerEventData eventData) { }
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }

		ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick
		{
			get => m_OnClick;
			set => m_OnClick = value;
		}

		// host: a user's click on the button.
		public void Press()
		{
			if (Usable) m_OnClick.Invoke();
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left) Press();
		}
	}

	public class Toggle : Selectable, IPointerClickHandler
	{
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }

		bool m_IsOn;
		ToggleGroup m_Group;
		ToggleEvent m_OnValueChanged = new ToggleEvent();

		public ToggleEvent onValueChanged
		{
			get => m_OnValueChanged;
			set => m_OnValueChanged = value;
		}

		public bool isOn
		{
			get => m_IsOn;
			set => Set(value, true);
		}

		// host: sets the value as a scene would hold it, without raising onValueChanged.
		public void SetIsOnWithoutNotify(bool value) => Set(value, false);

		public ToggleGroup group
		{
			get => m_Group;
			set => SetToggleGroup(value, true);
		}

		void Set(bool value, bool sendCallback)
		{
			if (m_IsOn == value) return;
			m_IsOn = value;
			if (m_Group != null && IsActive()) m_Group.RegisterToggle(this);
			if (m_Group != null && IsActive() && (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff)))
			{
				m_IsOn = true;
				m_Group.NotifyToggleOn(this, sendCallback);
			}
			if (sendCallback) m_OnValueChanged.Invoke(m_IsOn);
		}

		void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
		{
			ToggleGroup oldGroup = m_Group;
			if (m_Group != null) m_Group.UnregisterToggle(this);
			if (setMemberValue) m_Group = newGroup;
			if (m_Group != null && IsActive()) m_Group.RegisterToggle(this);
			if (newGroup != null && newGroup != oldGroup && m_IsOn && IsActive()) m_Group.NotifyToggleOn(this);
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			SetToggleGroup(m_Group, false);
		}

		protected override void OnDisable()
		{
			if (m_Group != null) m_Group.UnregisterToggle(this);
			base.OnDisable();
		}

		// host: a user's click: flips the toggle; in a group that does not allow switching off, the
		// toggle that is on stays on.
		public void Press()
		{
			if (Usable) isOn = !isOn;
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left) Press();
		}
	}

	public class ToggleGroup : UIBehaviour
	{
		// The registered toggles belong to this component alone: Instantiate's copy starts empty and
		// its toggles register as they are enabled, as in Unity.
		static readonly ConditionalWeakTable<ToggleGroup, List<Toggle>> registered = new ConditionalWeakTable<ToggleGroup, List<Toggle>>();

		bool m_AllowSwitchOff;

		public bool allowSwitchOff
		{
			get => m_AllowSwitchOff;
			set => m_AllowSwitchOff = value;
		}

		List<Toggle> Toggles
		{
			get
			{
				List<Toggle> list = registered.GetValue(this, _ => new List<Toggle>());
				list.RemoveAll(t => t == null);
				return list;
			}
		}

		public void RegisterToggle(Toggle toggle)
		{
			if (!Toggles.Contains(toggle)) Toggles.Add(toggle);
		}

		public void UnregisterToggle(Toggle toggle) => Toggles.Remove(toggle);

		public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
		{
			if (toggle == null || !Toggles.Contains(toggle))
				throw new ArgumentException("Toggle " + toggle + " is not part of ToggleGroup " + this);
			foreach (Toggle t in Toggles.ToArray())
			{
				if (t == toggle) continue;
				if (sendCallback) t.isOn = false;
				else t.SetIsOnWithoutNotify(false);
			}
		}

		public bool AnyTogglesOn() => Toggles.Any(t => t.isOn);
	}

	public class Slider : Selectable
	{
		[Serializable] public class SliderEvent : UnityEvent<float> { }

		float m_MinValue;
		float m_MaxValue = 1f;
		float m_Value;
		SliderEvent m_OnValueChanged = new SliderEvent();

		public SliderEvent onValueChanged
		{
			get => m_OnValueChanged;
			set => m_OnValueChanged = value;
		}

		public float minValue
		{
			get => m_MinValue;
			set { if (m_MinValue != value) { m_MinValue = value; Set(m_Value, true); } }
		}

		public float maxValue
		{
			get => m_MaxValue;
			set { if (m_MaxValue != value) { m_MaxValue = value; Set(m_Value, true); } }
		}

		public float value
		{
			get => m_Value;
			set => Set(value, true);
		}

		// host: sets the value as a scene would hold it, without raising onValueChanged.
		public void SetValueWithoutNotify(float input) => Set(input, false);

		// host: a user's drag of the handle to a value.
		public void Slide(float input)
		{
			if (Usable) Set(input, true);
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			Set(m_Value, false);
		}

		void Set(float input, bool sendCallback)
		{
			float v = input < m_MinValue ? m_MinValue : input > m_MaxValue ? m_MaxValue : input;
			if (m_Value == v) return;
			m_Value = v;
			if (sendCallback) m_OnValueChanged.Invoke(v);
		}
	}

	public class Dropdown : Selectable, IPointerClickHandler
	{
		[Serializable] public class DropdownEvent : UnityEvent<int> { }

		[Serializable]
		public class OptionData
		{
			string m_Text;

			public OptionData(string text) { m_Text = text; }

			public string text { get => m_Text; set => m_Text = value; }
		}

		Text m_CaptionText;
		List<OptionData> m_Options = new List<OptionData>();
		int m_Value;
		DropdownEvent m_OnValueChanged = new DropdownEvent();

		public DropdownEvent onValueChanged
		{
			get => m_OnValueChanged;
			set => m_OnValueChanged = value;
		}

		public Text captionText
		{
			get => m_CaptionText;
			set { m_CaptionText = value; RefreshShownValue(); }
		}

		public List<OptionData> options
		{
			get => m_Options;
			set { m_Options = value; RefreshShownValue(); }
		}

		// As in Unity: setting the value it has, or any value while there are no options, does nothing;
		// otherwise it is clamped to the options and onValueChanged is raised.
		public int value
		{
			get => m_Value;
			set => Set(value, true);
		}

		// host: a user's choice of the option at index in the opened list.
		public void Choose(int index)
		{
			if (Usable) Set(index, true);
		}

		void Set(int input, bool sendCallback)
		{
			if (input == m_Value || m_Options.Count == 0) return;
			m_Value = Math.Clamp(input, 0, m_Options.Count - 1);
			RefreshShownValue();
			if (sendCallback) m_OnValueChanged.Invoke(m_Value);
		}

		public void RefreshShownValue()
		{
			if (m_CaptionText == null) return;
			m_CaptionText.text = m_Options.Count > 0 ? m_Options[Math.Clamp(m_Value, 0, m_Options.Count - 1)].text ?? "" : "";
		}

		// Opening the list draws nothing here; the host picks an option with Choose.
		public virtual void OnPointerClick(PointerEventData eventData) { }
	}

	public class InputField : Selectable
	{
		[Serializable] public class OnChangeEvent : UnityEvent<string> { }

		string m_Text = "";
		Text m_TextComponent;
		OnChangeEvent m_OnValueChanged = new OnChangeEvent();

		public OnChangeEvent onValueChanged
		{
			get => m_OnValueChanged;
			set => m_OnValueChanged = value;
		}

		public Text textComponent
		{
			get => m_TextComponent;
			set { m_TextComponent = value; UpdateLabel(); }
		}

		public string text
		{
			get => m_Text;
			set => SetText(value, true);
		}

		// host: a user types the whole text into the field: onValueChanged, if it changed.
		public void Type(string input)
		{
			if (!Usable) return;
			SetText(input, true);
		}

		void SetText(string input, bool sendCallback)
		{
			input = (input ?? "").Replace("\0", "");
			if (m_Text == input) return;
			m_Text = input;
			UpdateLabel();
			if (sendCallback) m_OnValueChanged.Invoke(m_Text);
		}

		void UpdateLabel()
		{
			if (m_TextComponent != null) m_TextComponent.text = m_Text;
		}
	}
}
