// Stand-in for the script of the package Microsoft.AspNetCore.Components.CustomElements, which no registry here serves.
// Blazor imports this module before it starts and calls the initializer below once per registered component;
// the elements add their root components once Blazor has started.
let started;
const blazorStarted = new Promise(resolve => started = resolve);

export function afterStarted() {
    started();
}

window.registerBlazorCustomElement = (identifier, parameters) => {
    customElements.define(identifier, class extends HTMLElement {
        async connectedCallback() {
            const values = {};
            for (const { name, type } of parameters) {
                const attribute = name.replace(/[A-Z]/g, (letter, index) => (index ? '-' : '') + letter.toLowerCase());
                if (this.hasAttribute(attribute)) {
                    const value = this.getAttribute(attribute);
                    values[name] = type.startsWith('number') ? Number(value) : value;
                }
            }
            await blazorStarted;
            this.component = Blazor.rootComponents.add(this, identifier, values);
        }

        async disconnectedCallback() {
            (await this.component)?.dispose();
        }
    });
};
