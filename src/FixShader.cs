/*
 * Reassigns every material on this object and its children to the shader that Shader.Find returns
 * for that material's own shader name. Start gathers materials from mesh renderers and skinned
 * mesh renderers into two parallel lists, then applies the lookup index by index.
 */
using UnityEngine;


using System.Collections.Generic;



public class FixShader : MonoBehaviour {



private List<Material> thisMaterial;

private List<string> shaders;



void Start () {


// The two lists stay parallel: shaders[i] is the shader name read from thisMaterial[i], so both
// must be filled together.
thisMaterial = new List<Material>(6); 

shaders = new List<string>(6); 



MeshRenderer[] meshRenderers = GetComponentsInChildren<MeshRenderer>();

int rendererCount =meshRenderers.Length;



for (int i = 0; i < rendererCount; i++)  



{





for (int j = 0, length = meshRenderers[i].materials.Length; j < length; j++)



{




Material m = meshRenderers[i].materials[j];



thisMaterial.Add(m);



shaders.Add(m.shader.name);
}
}



SkinnedMeshRenderer[] skinnedMeshRenderers = GetComponentsInChildren<SkinnedMeshRenderer>();

rendererCount =skinnedMeshRenderers.Length;



for (int i = 0; i < rendererCount; i++)  



{




for (int j = 0, length = skinnedMeshRenderers[i].materials.Length; j < length; j++)



{



Material m = skinnedMeshRenderers[i].materials[j];



thisMaterial.Add(m);



shaders.Add(m.shader.name);
}
}



// Shader names are read for every material before any shader is replaced.
for(int i=0;i<thisMaterial.Count;i++){

thisMaterial[i].shader = Shader.Find(shaders[i]);



}

}



}
