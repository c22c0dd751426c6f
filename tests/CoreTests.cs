using System.Collections;
using System.Text;
using UnityEngine;
using Xunit;

public class CoreTests : GameTest {
	[Fact]
	public void XorEncrypterRoundTripsAndRefusesTamperedInput () {
		byte[] key = Encoding.UTF8.GetBytes ("secret");
		byte[] plain = Encoding.UTF8.GetBytes ("coins=1500;level=3");
		byte[] sealedBytes = XorEncrypter.XorEncrypt (plain, key);

		Assert.Equal (plain.Length + 2, sealedBytes.Length);
		Assert.NotEqual (plain, sealedBytes[..plain.Length]);
		Assert.Equal (plain, XorEncrypter.XorDecrypt (sealedBytes, key));

		sealedBytes[3] ^= 0x40;
		Assert.Null (XorEncrypter.XorDecrypt (sealedBytes, key));
		Assert.Null (XorEncrypter.XorEncrypt (plain, new byte[256]));
	}

	class Waiter : MonoBehaviour {
		public bool done;

		public IEnumerator Wait () {
			yield return StartCoroutine (Clk.WaitSeconds (1));
			done = true;
		}
	}

	[Fact]
	public void ClkWaitStopsWhilePaused () {
		var pause = new GameObject ("pause").AddComponent<PauseControl> ();
		var waiter = new GameObject ("waiter").AddComponent<Waiter> ();
		waiter.StartCoroutine (waiter.Wait ());

		Engine.Run (0.5f);
		pause.PauseGame ();
		Engine.Run (2);
		Assert.False (waiter.done);

		pause.UnpauseGame ();
		Engine.Run (0.6f);
		Assert.True (waiter.done);
	}
}
