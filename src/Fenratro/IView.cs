public interface IView<T>
{
	Controller<T> Controller { get; set; }

	void UpdateView(T model);
}
