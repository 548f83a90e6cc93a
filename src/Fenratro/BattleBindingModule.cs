/*
 * Binds battle types in Ninject: IBattleFactory resolves to BattleFactory and BattleController to
 * itself, both unscoped so each request builds a new object.
 */
using Fenratro.Battle;
using Ninject.Modules;

namespace Fenratro
{
    public class BattleBindingModule : NinjectModule
    {
        public override string Name => "BattleBindingModule";

        public override void Load()
        {
            Bind<IBattleFactory>().To<BattleFactory>();
            Bind<BattleController>().ToSelf();
        }
    }

    public class NinjectProxy<T>
    {
        public T Value { get; set; }
    }
}
