/*
 * On Start, fetches the sibling Story component and sets flags a test can poll; the finally block
 * sets isFinished even if that throws.
 */
using UnityEngine;
using NUnit.Framework;
using TMPro;

namespace Teltedor.Test
{
	public class TeltedorTestHelper : MonoBehaviour
	{
		private Story _story;
		private bool _isFinished;
		public bool isFinished { get { return _isFinished; }}
		private bool _success;
		public bool success { get { return _success; }}

		public void Start()
		{
			try
			{
				_story = GetComponent<Story>();
				_success = true;
			} finally
			{
				_isFinished = true;
			}
		}
	}
}
