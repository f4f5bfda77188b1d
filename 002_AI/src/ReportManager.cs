using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using TMPro;
using UI.Systems.Social.Chat;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

//The ReportManager Class will create buttons from a listings of Report Data objects. The reason buttons can be selected and
//anotherscene / webpage can be opened or climes can write a report through a form. This manager handles data collection, setup, and like to show the thank you.
//This manager takes data from a proximity of other managers, including ChatManager which supplies the possible meta information for the report.
public class ReportManager : SingleWindow<ReportManager>
{
   #region Serialized Pointes

   [SerializeField] private Dynamics   _dynamics;
   [SerializeField] private Components _components;
   [SerializeField] private Prefabs    _prefabs;

   #endregion

   #region Overriden Functions

   public override void Push(bool isModal = false)
   {
      base.Push(isModal);

      DeselectAllCategories();

      _components.formContainer.SetActive(false);
      _components.thankYouPage.SetActive(false);
      _components.additionalActionPage.SetActive(false);
      _components.sendingScreen.SetActive(false);
   }

   #endregion

   #region Unity Functions

   [SerializeField] private Listings _listings;

   #endregion

   #region Class Variables

   private ReportData _reportData = new ReportData();

   #endregion

   #region Inherited Methods

   protected override            void Awake()
   {
      base.Awake();

      this.SelfPopulate();
      this.BindFieldEntries();
   }

   #endregion

   #region Unity Events

   public void UE_Back()
   {
      _components.backButton.SetActive(false);
      _components.formContainer.SetActive(false);
   }

   public void UE_Submit()
   {
      this.ServerReportUser();
   }

   public void UE_Select(string id)
   {
      this.SelectCategory(id);
   }

   public void UE_ClickSupport()
   {
      Application.OpenURL(_dynamics.supportUrl);
   }

   public void UE_ClickURL()
   {
      Application.OpenURL(_reportData.reason.additionalActionUrl);
   }

   public void UE_ClickReportNumber()
   {
#if UNITY_ANDROID
      AndroidJavaClass  clipboardClass = new AndroidJavaClass("jp.ne.donuts.uniclipboard.Clipboard");
      clipboardClass.CallStatic("setText", _reportData.reportId);
#endif

      GUIUtility.systemCopyBuffer = _reportData.reportId;
   }

   #endregion

   #region Class Functions

   /// <summary>
   /// Fills up each list from the Category Listings.
   /// </summary>
   private void SelfPopulate()
   {
      this.CreateCategoryButtons();
   }

   /// <summary>
   /// Binds a change event to all input fields.
   /// </summary>
   private void BindFieldEntries()
   {
      foreach(Listings.Field _field in _listings.fields)
      {
         foreach(Listings.Field.Input input in _field.inputs)
         {
            input.input.onValueChanged.AddListener((string text) => { OnFieldTextChanged(text); });
         }
      }
   }

   /// <summary>
   /// Creates categories based off the Category Objects.
   /// </summary>
   private void CreateCategoryButtons()
   {
      foreach(Listings.Category category in _listings.categories)
      {
         foreach(Listings.Category.Reason reason in category.reasons)
         {
            Action action = () => { this.ProceedWithReason(reason); };

            reason.buttonInstance = this.CreateButton(reason.name, action);
         }
      }
   }

   /// <summary>
   /// Instantiates a reason button with the given label and click action.
   /// </summary>
   private GameObject CreateButton(string name, Action action)
   {
      //Prefab only needs to be edited once.
      _prefabs.reasonPrefabText.text = name;
      GameObject button = Instantiate(_prefabs.reasonButton.gameObject, _components.buttonContainer);

      button.GetComponent<Button>().onClick.AddListener(() => { action(); });

      return button;
   }

   /// <summary>
   /// Shows the views and sets some defaults.
   /// </summary>
   internal void Show()
   {
      this.Push();

      DeselectAllCategories();

      _components.categoryScrollRect.verticalNormalizedPosition = 1;

      _reportData.id       = -1;
      _reportData.name     = string.Empty;

      SetFieldLockState(Listings.FieldType.PlayerName, false);
      SetFieldLockState(Listings.FieldType.MapName, false);
   }

   internal void ReportPlayer(int ugid, string playerName)
   {
      this.Show();

      _reportData.id       = ugid;
      _reportData.name     = playerName;

      this.SelectCategory(Listings.Category.AutoSelectionType.Player);

      SetFieldLockState(Listings.FieldType.PlayerName, true);
   }

   internal void ReportMap(int mapId, string mapName)
   {
      this.Show();

      _reportData.id       = mapId;
      _reportData.name     = mapName;

      this.SelectCategory(Listings.Category.AutoSelectionType.Map);

      SetFieldLockState(Listings.FieldType.MapName, true);
   }

   #endregion

   #region Readonly Controls

   private void SetFieldLockState(Listings.FieldType fieldType, bool value)
   {
      foreach(Listings.Field field in _listings.fields)
      {
         if(field.type == fieldType)
         {
            foreach(Listings.Field.Input input in field.inputs)
            {
               input.input.readOnly       = value;
               input.input.textComponent.color = value ? _dynamics.readOnlyFieldTextColor : _dynamics.editableFieldTextColor;
            }
         }
      }
   }

   #endregion

   #region Category Selection

   private void SelectCategory(string id)
   {
      //Find target category to select.
      Listings.Category targetCategory = Array.Find(_listings.categories, (c) => { return c.id == id; });

      this.SelectCategory(targetCategory);
   }

   private void SelectCategory(Listings.Category category)
   {
      _components.reasonContainer.SetActive(true);

      //For each category, whenever it matchies the target, activates all of it's fields.
      //This also needs to append the report endpoint type.
      foreach(Listings.Category _category in _listings.categories)
      {
         bool isOn = (_category == category);

         _category.selection.SetActive(isOn);

         if(isOn) _reportData.reportEndpointType = _category.reportEndpointType;

         foreach(Listings.Category.Reason reason in _category.reasons)
         {
            reason.buttonInstance.SetActive(isOn);
         }
      }
   }

   private void SelectCategory(Listings.Category.AutoSelectionType type)
   {
      //Find target category to select.
      Listings.Category targetCategory = Array.Find(_listings.categories, (c) => { return c.autoSelectionType == type; });

      this.SelectCategory(targetCategory);
   }

   private void DeselectAllCategories()
   {
      _components.reasonContainer.SetActive(false);

      foreach(Listings.Category _category in _listings.categories)
      {
         _category.selection.SetActive(false);
      }
   }

   #endregion

   #region Object Access

   private void ProceedWithReason(Listings.Category.Reason reason)
   {
      _reportData.reason = reason;

      if(reason.additionalActionRequired)
      {
         this.TakeAdditionalAction();
      }
      else
      {
         this.ShowForm();
      }
   }

   #endregion

   #region Close Pink

   private void TakeAdditionalAction()
   {
      string pink = _dynamics.additionalActionText;

      pink = pink.Replace(_dynamics.additionalActionReasonInsert, _reportData.reason.name);
      pink = pink.Replace(_dynamics.additionalActionWebsiteInsert, _reportData.reason.additionalActionUrl);

      _components.additionalActionText.text = pink;

      _components.formContainer.SetActive(false); //Just in case it's open..
      _components.additionalActionPage.SetActive(true);
   }

   #endregion

   #region Field Validation

   /// <summary>
   /// Returns true if all the required fields in the set contains text. Does not actually validate if the text is correct.
   /// </summary>
   private bool AreRequiredFieldsFilled(List<Listings.FieldType> fieldIds)
   {
      foreach(Listings.Field _field in _listings.fields)
      {
         if(fieldIds.Contains(_field.type) && _field.required)
         {
            foreach(Listings.Field.Input input in _field.inputs)
            {
               if(input.input.text == string.Empty) return false;
            }
         }
      }

      return true;
   }

   private void OnFieldTextChanged(string text)
   {
      _components.submitButton.interactable = this.AreRequiredFieldsFilled(_reportData.reason.fields);
   }

   #endregion

   #region Show Form

   private void ShowForm()
   {
      _components.backButton.SetActive(true);

      _components.formContainer.SetActive(true);

      foreach(Listings.Field _field in _listings.fields)
      {
         bool isOn = _reportData.reason.fields.Contains(_field.type);

         _field.listObject.SetActive(isOn);

         foreach(Listings.Field.Input input in _field.inputs)
         {
            string fillText = string.Empty;

            switch(input.autoFillType)
            {
               case Listings.Field.AutoFillType.Reason:     fillText = _reportData.reason.name;                   break;
               case Listings.Field.AutoFillType.Date:       fillText = DateTime.Now.ToShortDateString();    break;
               case Listings.Field.AutoFillType.PlayerName: fillText = _reportData.name; break;
               case Listings.Field.AutoFillType.MapName:    fillText = _reportData.name;    break;
            }

            input.input.text = fillText;
         }
      }
   }

   #endregion

   #region Send Report

   private string GetCommentText()
   {
      string log = string.Empty;

      //Get all input text marked as a type of "comment".
      foreach(Listings.Field field in _listings.fields)
      {
         if(_reportData.reason.fields.Contains(field.type))
         {
            foreach(Listings.Field.Input input in field.inputs)
            {
               if(input.comments) log += input.input.text;
            }
         }
      }

      return log;
   }

   private string GetDeviceInfo()
   {
      string result = 
          "Device Info:<br>"
        + $"Current Version: {CurrentVersion.version} <br>"
        + $"Operating System: {SystemInfo.operatingSystem} <br>"
        + $"Device Model: {SystemInfo.deviceModel} <br>"
        + $"Device Type: {SystemInfo.deviceType} <br>"; //Device Type: desktop/mobile

      return result;
   }

   private void BuildForm(ref WWWForm form)
   {
      //Add individual meta for each endpoint, such as ID or name.
      foreach(Listings.Field _field in _listings.fields)
      {
         if(_reportData.reason.fields.Contains(_field.type))
         {
            switch(_field.type)
            {
               case Listings.FieldType.MapName:
               case Listings.FieldType.PlayerName:

                  //This is a bit redundant, but it is critical the loaders use specific names.
                  //Name should really only ever be used for arena reports.
                  if(_reportData.reportEndpointType == ReportEndpointType.Arena)
                  {
                     form.AddField("name", _field.inputs[0].input.text);
                  }
                  else if(_reportData.reportEndpointType == ReportEndpointType.Player)
                  {
                     form.AddField("name", _field.inputs[0].input.text);
                  }

                  break;

               case Listings.FieldType.Creator:
                  
                  if(_reportData.reportEndpointType == ReportEndpointType.Home)
                  {
                     //Same as above.
                     form.AddField("owner", _field.inputs[0].input.text);
                  }
                  else if(_reportData.reportEndpointType == ReportEndpointType.Gizmo)
                  {
                     form.AddField("owner", _field.inputs[0].input.text);
                  }

                  break;
            }
         }
      }
   }

   private string GetMeta()
   {
      string meta = string.Empty;

      string chatLog = ChatManager.instance.GetChatLog(-1, true);

      if(_reportData.reason.includeCommonsChatLog && chatLog != string.Empty)
      {
         meta += "Commons Chat Log:<br>" + chatLog;
      }

      if(_reportData.reportEndpointType == ReportEndpointType.Bug)
      {
         meta += this.GetDeviceInfo();
      }

      return meta;
   }

   private void ShowThankYouPage(string reportNumber)
   {
      _reportData.reportId = reportNumber;

      _components.sendingScreen.SetActive(false);

      _components.thankYouPage.SetActive(true);

      _components.thankYouText.text = _dynamics.thankYouText.Replace(_dynamics.thankYouReportNumberInsert, "\n\n" + reportNumber + "\n\n");
   }

   private void ServerReportUser()
   {
      _components.sendingScreen.SetActive(true);

      _components.backButton.SetActive(false);
      _components.formContainer.SetActive(false);

      WWWForm form = new WWWForm();

      if(_reportData.id != -1)
      {
         form.AddField("ugid", _reportData.id);
         form.AddField("id"  , _reportData.id);
      }
      else if(_reportData.reportEndpointType == ReportEndpointType.Player)
      {
         form.AddField("ugid", 0);
         form.AddField("name", "no_name_available");
      }

      form.AddField("reason", _reportData.reason.name);

      this.BuildForm(ref form);

      form.AddField("comments", GetCommentText());
      form.AddField("meta", GetMeta());

      u.Server.Send<ReportUserReponse>($"report/{_reportData.reportEndpointType.ToString().ToLower()}", form, 
            
      (ReportUserReponse data) =>
      {
         this.ShowThankYouPage(data.reference_id);
      }, 

      (ErrorMap errorMap) =>
      {
         this.Pop();

         this._components.sendingScreen.SetActive(false);
      }, false);
   }

   #endregion
   #region Class Structures

   [Serializable]
   class Dynamics
   {
      [SerializeField] internal string additionalActionReasonInsert;
      [SerializeField] internal string additionalActionWebsiteInsert;
      [SerializeField, Multiline(4, order = 1)] internal string additionalActionText;
      [SerializeField] internal string supportUrl;
      [SerializeField, Multiline(4, order = 1), Space(15)] internal string thankYouText;
      [SerializeField] internal string thankYouReportNumberInsert;
      [SerializeField] internal Color editableFieldTextColor;
      [SerializeField] internal Color readOnlyFieldTextColor;
   }

   private class ReportData
   {
      internal string        name;
      internal int           id;
      internal Listings.Category.Reason reason;
      internal string        reportId;
      internal ReportEndpointType    reportEndpointType;
   }

	[Serializable]
	class Components
	{
		[SerializeField] internal GameObject    backButton;
		[SerializeField] internal GameObject    reasonContainer;
		[SerializeField] internal GameObject    additionalActionPage;
		[SerializeField] internal GameObject    thankYouPage;
		[SerializeField] internal GameObject    formContainer;
		[SerializeField] internal Transform     buttonContainer;
		[SerializeField] internal ScrollRect    categoryScrollRect;
		[SerializeField] internal Button        submitButton;

		[SerializeField] internal TextMeshProUGUI additionalActionText;
		[SerializeField] internal TextMeshProUGUI thankYouText;

		[SerializeField] internal GameObject    sendingScreen;
	}

	[Serializable]
	class Prefabs
	{
		[SerializeField] internal Button reasonButton; //Used to instantiate all the reason buttons.
		[SerializeField] internal TextMeshProUGUI reasonPrefabText;
	}

	[Serializable]
   class Listings
   {
      [SerializeField] internal Field[]    fields;
      [SerializeField] internal Category[] categories;

      [Serializable]
      internal class Field
      {
         [SerializeField] internal FieldType type;
         [SerializeField] internal bool      required;
         [SerializeField, Space(15)] internal GameObject  listObject;
         [SerializeField] internal Input[] inputs;

         [Serializable]
         internal class Input
         {
            [SerializeField] internal bool        comments;
            [SerializeField] internal AutoFillType autoFillType;
            [SerializeField] internal string      name;
            [SerializeField] internal TMP_InputField input;
         }

         internal enum AutoFillType
         {
            None, Reason, Date, PlayerName, MapName
         }
      }

      [Serializable]
      internal class Category
      {
         [SerializeField] internal string       name;
         [SerializeField] internal string       id;
         [SerializeField] internal GameObject   selection;
         [SerializeField] internal AutoSelectionType autoSelectionType;

         [SerializeField] internal ReportEndpointType reportEndpointType;

         [SerializeField] internal Reason[]     reasons;

         [Serializable]
         internal class Reason
         {
            [SerializeField] internal string name;
            [SerializeField] internal bool   includeCommonsChatLog;
            [SerializeField] internal bool   additionalActionRequired;
            [SerializeField] internal string additionalActionUrl;
            [SerializeField] internal List<FieldType> fields;
            internal GameObject buttonInstance;
         }

         internal enum AutoSelectionType
         {
            None, Player, Map
         }
      }

      internal enum FieldType
      {
         IssueAndDate, MapName, PlayerName, Creator, DateCreated, Description
      }
   }

   enum ReportEndpointType
   {
      Player, Arena, Home, Gizmo, Bug
   }

   #endregion
}
