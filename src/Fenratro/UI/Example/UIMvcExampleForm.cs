/*
 * Demo form that shows player data and edits it through buttons. Awake creates a
 * PlayerDataController over a fresh PlayerData and registers the form as its view. The button
 * handlers change the model either through the controller or directly on the model. PlayerData
 * raises PropertyChanged from its setters and whenever its character list gains or loses an item.
 * UpdateView rebuilds the three labels from the model.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Fenratro.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI.Example
{
    //demo Mvc結構
    //model: 為了不改變不會改變本身結構的Data所做的。
    //controller:為了model能作動能存在的，管理model，衍生出UndoRedo為了能撤銷的，
    //view: 顯示視覺。
    //詳情在Controller.cs
    public class UIMvcExampleForm : UIForm, IView<UIMvcExampleForm.PlayerData>
    {
        [SerializeField] private Text textName;
        [SerializeField] private Text textMoney;
        [SerializeField] private Text textCharacter;
        [SerializeField] private InputField inputName;

        public Controller<PlayerData> Controller { get; set; }

        protected override void Awake()
        {
            base.Awake();

            // The form keeps no field for this controller; the handlers below reach it only
            // through the Controller property.
            var dataController = new PlayerDataController(new PlayerData());
            dataController.AddView(this);
        }


        public void OnAddClick()
        {
            // The cast gives access to AddCharacter. The new name uses the current count, so with
            // 2 characters the new entry is "Name 2".
            var playerDataController = Controller as PlayerDataController;
            playerDataController.AddCharacter("Name " + playerDataController.Model.Character.Count);
        }

        public void OnRemoveClick()
        {
            // Always removes the first entry, working on the list directly instead of through the
            // controller; the list's ItemRemoved event still reports the change.
            Controller.Model.Character.RemoveAt(0);
        }

        public void OnChangeClick()
        {
            Controller.Model.Name = inputName.text;
        }


        public void UpdateView(PlayerData model)
        {
            textName.text = "Name: " + model.Name;
            textMoney.text = "Money: " + model.Money;
            // Joins the character names through the ToString extension, using each string as its
            // own text.
            textCharacter.text = "Char: " + model.Character.ToString((item) => item); 
        }

        //因為加了NotifyPropertyChangedController，
        //Model改變後會自動執行UpdateView進行更新。
        public class PlayerDataController : NotifyPropertyChangedController<PlayerData>
        {
            public PlayerDataController(PlayerData model) : base(model, null) { }

            public void AddCharacter(string name)
            {
                Model.Character.Add(name);
            }
            public void RemoveUser(string name)
            {
                Model.Character.Remove(name);
            }
        }

        public class PlayerData : INotifyPropertyChanged
        {
            private EventBasedList<string> _character;
            public virtual EventBasedList<string> Character
            {
                get { return _character; }
                set
                {
                    // Reference comparison, so assigning the same list instance raises no event,
                    // while a different list with equal contents still does.
                    if (ReferenceEquals(_character , value))
                        return;

                    _character = value;
                    OnPropertyChanged("Character");
                }
            }

            private int _money;
            public virtual int Money
            {
                get { return _money; }
                set
                {
                    if (_money == value)
                        return;

                    _money = value;
                    OnPropertyChanged("Money");
                }
            }

            private string _name;
            public virtual string Name
            {
                get { return _name; }
                set
                {
                    // string.Equals accepts nulls, so setting the same text, or null over null,
                    // raises nothing.
                    if (string.Equals(_name , value))
                        return;

                    _name = value;
                    OnPropertyChanged("Name");
                }
            }

            public PlayerData()
            {
                // Assigned before anyone can subscribe, so this first change notification finds no
                // handler.
                Character = new EventBasedList<string>();
                Character.ItemAdded += Character_ItemAdded;
                // Additions and removals share one handler, and both report the change as the
                // property "Character".
                Character.ItemRemoved += Character_ItemAdded;
            }

            private void Character_ItemAdded(object sender, EventBasedList<string>.ItemChangeEventArgs e)
            {
                if (PropertyChanged != null)
                {
                    PropertyChangedEventArgs arg = new PropertyChangedEventArgs("Character");
                    PropertyChanged(this, arg);
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public virtual void OnPropertyChanged(string propertyName)
            {
                // The delegate is copied to a local so the null check and the call both use the
                // same handler list.
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
