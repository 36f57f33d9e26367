using UnityEngine;


using System.Collections.Generic;



public class FixShader : MonoBehaviour {



private List<Material> thisMaterial;

private List<string> shaders;



/// <summary>
/// Reassigns each material's shader by looking it up by name, so loaded models use the shader with
/// that name available at runtime.
/// </summary>
void Start () {


thisMaterial = new List<Material>(6); 

shaders = new List<string>(6); 



MeshRenderer[] ms = GetComponentsInChildren<MeshRenderer>();

int tA =ms.Length;



for (int i = 0; i < tA; i++)  



{





for (int j = 0, length = ms[i].materials.Length; j < length; j++)



{




// Reading .materials gives per-renderer material instances, so the shader change does not touch
// shared materials.
Material m = ms[i].materials[j];



thisMaterial.Add(m);



shaders.Add(m.shader.name);
}
}



SkinnedMeshRenderer[] ms1 = GetComponentsInChildren<SkinnedMeshRenderer>();

tA =ms1.Length;



for (int i = 0; i < tA; i++)  



{




for (int j = 0, length = ms1[i].materials.Length; j < length; j++)



{



Material m = ms1[i].materials[j];



thisMaterial.Add(m);



shaders.Add(m.shader.name);
}
}



for(int i=0;i<thisMaterial.Count;i++){

// Shader.Find returns null when no shader of that name is available.
thisMaterial[i].shader = Shader.Find(shaders[i]);



}

}



}
