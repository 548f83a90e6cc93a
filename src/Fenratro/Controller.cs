/*
 * Keeps one model and a list of views and pushes the model to views by calling UpdateView on them.
 * AddView links a view back to its controller and sends it the current model at once;
 * OnModelChanged sends the model to every registered view. Replacing Model does not refresh views
 * by itself. The INotifyPropertyChanged subclass moves its PropertyChanged subscription from the
 * old model to the new one, so property changes on the model reach all views.
 */
using System.Collections.Generic;
using System.ComponentModel;

public class Controller<T>
{
    private T _model;

    public virtual T Model {
        get {
            return _model;
        }
        set {
            // Assigning an equal value is skipped, and a null current model always takes the new
            // value.
            if (_model != null)
            {
                if (_model.Equals(value))
                    return;
            }
            _model = value;
        }
    }

    protected List<IView<T>> Views { get; set; }

    public Controller()
    {
        Views = new List<IView<T>>();
    }

    /// <summary>
    /// Model can be set before Views exists because the base setter never touches Views; each view
    /// then receives the model as it is added.
    /// </summary>
    public Controller(T model, params IView<T>[] view)
    {
        Model = model;
        Views = new List<IView<T>>();
        if(view != null)
        {
            for(int i = 0; i < view.Length; i++)
            {
                AddView(view[i]);
            }
        }
    }

    public void AddView(IView<T> view)
    {
        // The controller link is set before the first UpdateView, so a view can reach its
        // controller while it draws; that first model may be null.
        view.Controller = this;
        view.UpdateView(Model);
        Views.Add(view);
    }

    public void RemoveView(IView<T> view)
    {
        view.Controller = null;
        Views.Remove(view);
    }

    protected void OnModelChanged()
    {
        for (int i = 0; i < Views.Count; i++)
        {
            Views[i].UpdateView(Model);
        }
    }

    /// <summary>
    /// This matches the PropertyChangedEventHandler signature so it can be subscribed to the model;
    /// sender and args are ignored and the whole model is resent.
    /// </summary>
    protected void OnModelChanged(object sender, PropertyChangedEventArgs e)
    {
        for (int i = 0; i < Views.Count; i++)
        {
            Views[i].UpdateView(Model);
        }
    }

}

public class NotifyPropertyChangedController<T> : Controller<T> where T : INotifyPropertyChanged {

    public override T Model {
        set {
            if (Model != null)
            {
                if (Model.Equals(value))
                    return;
                // Unsubscribing the old model stops its changes from reaching these views; the
                // equality check above keeps the same model from being subscribed twice.
                Model.PropertyChanged -= OnModelChanged;
            }
            base.Model = value;
            if (Model != null)
                Model.PropertyChanged += OnModelChanged;
        }
    }

    public NotifyPropertyChangedController(T model, params IView<T>[] view) : base(model, view){
    }

    public NotifyPropertyChangedController() : base(){
    }
}
