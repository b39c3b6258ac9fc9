namespace Agilent.AriaMx.Infrastructure
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;

	/// <summary>
	/// Class which provides helper methods to make tree navigation easier.
	/// </summary>
	public static class TreeHelper
	{
		/// <summary>
		/// Find the ancestor that satisfy predicate
		/// </summary>
		/// <param name="dependencyObject">
		/// DependencyObject
		/// </param>
		/// <param name="predicate">
		/// predicate to be satisfied by ancestor
		/// </param>
		/// <returns>
		/// found ancestor, otherwise null
		/// </returns>
		public static DependencyObject FindAncestor(DependencyObject dependencyObject, Func<DependencyObject, bool> predicate)
		{
			// The start object itself is tested first, so it can be returned. The walk follows the
			// logical tree, not the visual tree.
			if (predicate.Invoke(dependencyObject))
			{
				return dependencyObject;
			}

			DependencyObject parent = null;
			parent = LogicalTreeHelper.GetParent(dependencyObject);

			if (parent != null)
			{
				return FindAncestor(parent, predicate);
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Find ancestor of certain type
		/// </summary>
		/// <typeparam name="T">
		/// Type
		/// </typeparam>
		/// <param name="reference">
		/// Depedency Object
		/// </param>
		/// <returns>
		/// Found ancestor, otherise null
		/// </returns>
		public static T GetAncestor<T>(DependencyObject reference)
			where T : DependencyObject
		{
			// Unlike FindParent, the search starts at the parent, so reference itself is never
			// returned.
			DependencyObject parent = VisualTreeHelper.GetParent(reference);
			while (parent != null && !(parent is T))
			{
				parent = VisualTreeHelper.GetParent(parent);
			}

			if (parent != null)
			{
				return (T)parent;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Find visual child of specified type T.
		/// </summary>
		/// <typeparam name="T">
		/// Type
		/// </typeparam>
		/// <param name="obj">
		/// <see cref="DependencyObject"/>
		/// </param>
		/// <returns>
		/// Visual child, otherwise null
		/// </returns>
		public static T FindVisualChild<T>(this DependencyObject obj) where T : DependencyObject
		{
			if (obj == null)
			{
				return null;
			}

			// Depth-first search: the first match in child order is returned, descending into each
			// child before moving to its next sibling.
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
			{
				DependencyObject child = VisualTreeHelper.GetChild(obj, i);
				if (child != null && child is T)
				{
					return (T)child;
				}

				T childOfChild = FindVisualChild<T>(child);
				if (childOfChild != null)
				{
					return childOfChild;
				}
			}

			return null;
		}

		/// <summary>
		/// Find visual parent by type T.
		/// </summary>
		/// <typeparam name="T">
		/// Type
		/// </typeparam>
		/// <param name="dep">
		/// <see cref="DependencyObject"/>
		/// </param>
		/// <returns>
		/// Visual child, otherwise null
		/// </returns>
		public static T FindParent<T>(this DependencyObject dep) where T : DependencyObject
		{
			// dep itself is returned if it already is a T.
			while (dep != null && !(dep is T))
			{
				dep = VisualTreeHelper.GetParent(dep);
			}

			return dep as T;
		}

		/// <summary>
		/// Finds a descendant object based on its name.
		/// </summary>
		/// <param name="parent">
		/// Dependency Object parent
		/// </param>
		/// <param name="name">
		/// Name
		/// </param>
		/// <returns>
		/// Visual descendent with specified child
		/// </returns>
		public static DependencyObject FindVisualDescendantByName(DependencyObject parent, string name)
		{
			if (parent == null)
			{
				return null;
			}

			FrameworkElement thisChild = null;
			// Depth-first search; children that are not FrameworkElements are neither matched nor
			// searched below.
			for (int childIndex = 0, childCount = VisualTreeHelper.GetChildrenCount(parent); childIndex < childCount; childIndex++)
			{
				thisChild = VisualTreeHelper.GetChild(parent, childIndex) as FrameworkElement;
				if (thisChild != null)
				{
					if (thisChild.Name == name)
					{
						break;
					}

					thisChild = FindVisualDescendantByName(thisChild, name) as FrameworkElement;
					if (thisChild != null)
					{
						break;
					}
				}
			}

			return thisChild;
		}

		/// <summary>
		/// Finds a descendantobject of a tag item.
		/// </summary>
		/// <param name="parent">
		/// <see cref="DependencyObject"/>
		/// </param>
		/// <param name="tag">
		/// Unique tag
		/// </param>
		/// <returns>
		/// Dependency Object
		/// </returns>
		public static DependencyObject FindVisualDescendantByTag(DependencyObject parent, string tag)
		{
			if (parent == null)
			{
				return null;
			}

			FrameworkElement thisChild = null;
			for (int childIndex = 0, childCount = VisualTreeHelper.GetChildrenCount(parent); childIndex < childCount; childIndex++)
			{
				thisChild = VisualTreeHelper.GetChild(parent, childIndex) as FrameworkElement;
				if (thisChild != null)
				{
					// Only string tags can match; a tag of another type is treated as null.
					var thisChildTag = thisChild.Tag as string;
					if (thisChildTag == tag)
					{
						break;
					}

					thisChild = FindVisualDescendantByTag(thisChild, tag) as FrameworkElement;
					if (thisChild != null)
					{
						break;
					}
				}
			}

			return thisChild;
		}
	}
}
