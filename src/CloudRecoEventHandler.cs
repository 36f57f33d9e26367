/*
 * Turns the scan line object it was given on or off.
 */
using UnityEngine;

//云识别场景的扫描线
public class CloudRecoEventHandler : MonoBehaviour {

	public GameObject scanLine;

	// 显示or隐藏扫描线
	public void ShowScanLine(bool show) {
		scanLine.SetActive (show);
	}
}
