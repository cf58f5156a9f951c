// Stand-in for the Trados Studio SDK assembly Sdl.Desktop.IntegrationApi: the application host, its
// controllers, and the view parts that Studio creates from a plug-in's attributes.
using System;
using System.Collections.Generic;
using Sdl.Desktop.IntegrationApi.Interfaces;

namespace Sdl.Desktop.IntegrationApi
{
    /// <summary>Gives the one running application of type T.</summary>
    public static class ApplicationHost<T> where T : AbstractApplication, new()
    {
        private static readonly Lazy<T> application = new Lazy<T>(() => new T());

        public static T Application => application.Value;
    }

    /// <summary>An application holds one controller of each type it registered.</summary>
    public abstract class AbstractApplication
    {
        private readonly Dictionary<Type, object> controllers = new Dictionary<Type, object>();

        protected void RegisterController(object controller)
        {
            controllers[controller.GetType()] = controller;
        }

        /// <summary>The registered controller of type T, or null when the application has none.</summary>
        public T GetController<T>() where T : class
        {
            return controllers.TryGetValue(typeof(T), out object controller) ? (T)controller : null;
        }
    }

    /// <summary>
    /// Base of a plug-in's view part. Studio creates the part, calls Initialize once, then shows the control
    /// that GetContentControl returns; a host does the same through Create and Control.
    /// </summary>
    public abstract class AbstractViewPartController
    {
        private IUIControl control;

        protected abstract IUIControl GetContentControl();

        protected abstract void Initialize();

        /// <summary>The part's control, asked from the part once.</summary>
        public IUIControl Control => control ?? (control = GetContentControl());

        /// <summary>Creates the view part of the given type (public or not) and initializes it, as Studio does.</summary>
        public static AbstractViewPartController Create(Type viewPartType)
        {
            var part = (AbstractViewPartController)Activator.CreateInstance(viewPartType, nonPublic: true);
            part.Initialize();
            return part;
        }
    }
}

namespace Sdl.Desktop.IntegrationApi.Interfaces
{
    /// <summary>Marks a control that Studio can host in a view part.</summary>
    public interface IUIControl
    {
    }
}

namespace Sdl.Desktop.IntegrationApi.Extensions
{
    /// <summary>Declares a view part: its id, the resource names of its name and description, and its icon.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ViewPartAttribute : Attribute
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Icon { get; set; }
    }

    public enum DockType
    {
        Top,
        Bottom,
        Left,
        Right,
        Fill
    }

    /// <summary>Places a view part in the view of the given controller type, docked and sized.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ViewPartLayoutAttribute : Attribute
    {
        public ViewPartLayoutAttribute(Type locationByType)
        {
            LocationByType = locationByType;
        }

        public Type LocationByType { get; }
        public DockType Dock { get; set; }
        public int Height { get; set; }
        public int Width { get; set; }
        public int MinHeight { get; set; }
    }
}
