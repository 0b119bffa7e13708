using Xunit;

namespace App.Tests
{
    /// <summary>
    /// The registry through which the program's view models get their services.
    /// </summary>
    public class TypeRegistryTests
    {
        public interface IDetector { }
        public sealed class Detector : IDetector { }
        public interface IDialog { IDetector Detector { get; } }
        public sealed class Dialog : IDialog
        {
            public Dialog(IDetector detector) { Detector = detector; }
            public IDetector Detector { get; private set; }
        }

        [Fact]
        public void SingletonsAreSharedAndOtherRegistrationsAreNewEachTime()
        {
            TypeRegistry.RegisterSingleton<IDetector, Detector>();
            TypeRegistry.Register<IDialog, Dialog>();

            var first = TypeRegistry.Resolve<IDialog>();
            var second = TypeRegistry.Resolve<IDialog>();

            Assert.NotSame(first, second);
            Assert.Same(TypeRegistry.Resolve<IDetector>(), first.Detector);
            Assert.Same(first.Detector, second.Detector);
        }

        public sealed class Store { }

        // a type registered under itself was resolved through its own registration without end
        [Fact]
        public void TypeRegisteredUnderItselfIsCreated()
        {
            TypeRegistry.RegisterSingleton<Store, Store>();

            Assert.Same(TypeRegistry.Resolve<Store>(), TypeRegistry.Resolve<Store>());
        }
    }
}
