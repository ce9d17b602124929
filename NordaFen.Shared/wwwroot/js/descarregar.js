// Guarda um ficheiro no computador: os bytes chegam em Base64 e são descarregados com o nome dado.
export function guardarFicheiro(nome, tipo, base64) {
    const binario = atob(base64);
    const bytes = new Uint8Array(binario.length);
    for (let i = 0; i < binario.length; i++) {
        bytes[i] = binario.charCodeAt(i);
    }

    const endereco = URL.createObjectURL(new Blob([bytes], { type: tipo }));
    const ligacao = document.createElement("a");
    ligacao.href = endereco;
    ligacao.download = nome;
    document.body.appendChild(ligacao);
    ligacao.click();
    ligacao.remove();
    setTimeout(() => URL.revokeObjectURL(endereco), 0);
}
